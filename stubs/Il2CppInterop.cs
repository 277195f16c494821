// Stand-in for Il2CppInterop: object pointers, struct arrays and class/field handles. A class
// pointer stands for the managed type and a field's flags are read from the managed field.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _next;
        /// <summary>
        /// A counter from 1, not a native address as in Il2CppInterop; GetInstanceID in the Unity
        /// stub casts it to int.
        /// </summary>
        public IntPtr Pointer { get; } = new IntPtr(Interlocked.Increment(ref _next));
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> where T : unmanaged
    {
        private readonly T[] _items;
        public Il2CppStructArray(T[] items) => _items = items;
        public T this[int i] { get => _items[i]; set => _items[i] = value; }
        public int Length => _items.Length;
        public T[] ToArray() => (T[])_items.Clone();
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppClassPointerStore<T>
    {
        public static IntPtr NativeClassPtr => IL2CPP.Handle(typeof(T));
    }

    public static class IL2CPP
    {
        private static readonly List<object> Handles = new List<object>();

        internal static IntPtr Handle(object o)
        {
            int i = Handles.IndexOf(o);
            if (i < 0) { Handles.Add(o); i = Handles.Count - 1; }
            return new IntPtr(i + 1);
        }

        public static IntPtr GetIl2CppField(IntPtr klass, string name)
        {
            var f = ((Type)Handles[(int)klass - 1]).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            return f == null ? IntPtr.Zero : Handle(f);
        }

        public static int il2cpp_field_get_flags(IntPtr field) => (int)((FieldInfo)Handles[(int)field - 1]).Attributes;
    }
}
