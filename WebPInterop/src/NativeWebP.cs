/*
 * Declares four cdecl P/Invoke entry points into the native ImageCode.dll; callers pass unmanaged
 * memory as IntPtr together with explicit sizes.
 */
using System;
using System.Runtime.InteropServices;

namespace WebPInterop
{
    internal static class NativeWebP
    {
        /// <summary>
        /// Width and height come back through out parameters, and the int result is left to callers
        /// to check.
        /// </summary>
        [DllImport("ImageCode.dll", EntryPoint = "NoesisWebPGetDimensions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NoesisWebPGetDimensions(out int width, out int height,
            IntPtr data, int dataSize);

        [DllImport("ImageCode.dll", EntryPoint = "NoesisWebPLoad", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NoesisWebPLoad(IntPtr input,
            IntPtr output, int size);

        /// <summary>
        /// The native side writes the output pointer and its length through out parameters.
        /// </summary>
        [DllImport("ImageCode.dll", EntryPoint = "NoesisWebPSave", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NoesisWebPSave(out IntPtr output, out int outputSize,
            IntPtr input, int width, int height, int quality);

        /// <summary>
        /// This has no return value, so callers get no status from it.
        /// </summary>
        [DllImport("ImageCode.dll", EntryPoint = "NoesisWebPFreeImage", CallingConvention = CallingConvention.Cdecl)]
        public static extern void NoesisWebPFreeImage(IntPtr image);
    }
}
