using System;
using System.Runtime.InteropServices;

namespace iDetector
{
    /// <summary>
    /// Copies arrays of marshalled structs to and from native memory and byte arrays.
    /// </summary>
    public static class SdkParamConvertor<T> where T : struct
    {
        /// <summary>Fills the whole array from the structs stored one after another at ptr.</summary>
        public static void IntPtrToStructArray(IntPtr ptr, ref T[] items)
        {
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = (T)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + i * size), typeof(T));
            }
        }

        /// <summary>Writes the structs one after another into the memory ptr points at.</summary>
        public static void StructArrayToIntPtr(T[] items, ref IntPtr ptr)
        {
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < items.Length; i++)
            {
                Marshal.StructureToPtr(items[i], new IntPtr(ptr.ToInt64() + i * size), false);
            }
        }

        public static T[] BytesToStruct(byte[] bytes)
        {
            T[] items = new T[bytes.Length / Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                IntPtrToStructArray(handle.AddrOfPinnedObject(), ref items);
            }
            finally
            {
                handle.Free();
            }
            return items;
        }

        public static byte[] StructToBytes(T[] items)
        {
            byte[] bytes = new byte[items.Length * Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                IntPtr ptr = handle.AddrOfPinnedObject();
                StructArrayToIntPtr(items, ref ptr);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }
    }

    /// <summary>
    /// Pins an object for as long as it is in use, so native code can work on its memory.
    /// </summary>
    public class MemLock : IDisposable
    {
        private GCHandle _handle;

        public MemLock(object obj)
        {
            _handle = GCHandle.Alloc(obj, GCHandleType.Pinned);
        }

        public IntPtr Addr()
        {
            return _handle.AddrOfPinnedObject();
        }

        /// <summary>
        /// The pinned IntPtr's current value, e.g. a handle native code wrote through Addr().
        /// </summary>
        public IntPtr TargetAddr
        {
            get { return (IntPtr)_handle.Target; }
        }

        public void Dispose()
        {
            if (_handle.IsAllocated)
            {
                _handle.Free();
            }
        }
    }
}
