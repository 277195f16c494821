/*
 * Looks up a named field in the IL2CPP class behind T and returns true only for a static field
 * that is not const. A missing class, a missing field or any exception gives false.
 */
using System;
using System.Reflection;
using Il2CppInterop.Runtime;

namespace ZenroLix
{
    // Checks whether a static IL2CPP field of a type can be written.
    internal static class Statics
    {
        public static bool Writable<T>(string field)
        {
            try
            {
                IntPtr klass = Il2CppClassPointerStore<T>.NativeClassPtr;
                if (klass == IntPtr.Zero) return false;
                IntPtr f = IL2CPP.GetIl2CppField(klass, field);
                if (f == IntPtr.Zero) return false;
                var flags = (FieldAttributes)IL2CPP.il2cpp_field_get_flags(f);
                // Literal marks const fields, which have no storage that could be written.
                return (flags & FieldAttributes.Static) != 0 && (flags & FieldAttributes.Literal) == 0;
            }
            catch { return false; }
        }
    }
}
