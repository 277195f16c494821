using System;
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
                // A missing class, a missing field or any interop exception gives false instead of
                // throwing.
                if (klass == IntPtr.Zero) return false;
                IntPtr f = IL2CPP.GetIl2CppField(klass, field);
                if (f == IntPtr.Zero) return false;
                int flags = IL2CPP.il2cpp_field_get_flags(f);
                return (flags & 0x10) != 0 && (flags & 0x40) == 0;
            }
            catch { return false; }
        }
    }
}
