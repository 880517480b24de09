/*
 * Routes two helper calls to a native SapiHelper.dll built for the current process architecture:
 * one writes a byte buffer through a caller-supplied callback, the other reads two integers out of
 * an SPEVENT. Each wrapper asks NativeArchitecture which build to use and forwards its arguments
 * unchanged to one of four nested import classes, which differ only in the library subfolder. On a
 * non-Windows OS, or on an architecture other than x86, x64, Arm or Arm64, every call throws
 * PlatformNotSupportedException before native code is reached. STREAM_SEEK holds the COM stream
 * seek-origin numbers.
 */
#nullable disable annotations

using System;
using System.Runtime.InteropServices;

namespace Briteza.Tts.Net
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Callback handed to native code as a cdecl function pointer. The marshaller sizes the
        /// incoming byte array from numDataBytes (parameter index 1), so a call with numDataBytes
        /// of 512 yields a 512-element managed array. The UInt32 return value goes back to the
        /// native caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate UInt32 fnWriteBytes(
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
        Byte[] dataBytes,
        Int32 numDataBytes);

        /// <summary>
        /// pBytes is passed by reference, so the native side receives that byte's address; a caller
        /// can pass the first element of a buffer with its length in nBytes. pNumWritten is filled
        /// in by the native call.
        /// </summary>
        internal static void sapi_WriteBytes(
            ref Byte pBytes,
            UInt32 nBytes,
            out UInt32 pNumWritten,
            fnWriteBytes writer)
        {
            // NativeArchitecture is read on every call, so the OS check and the architecture
            // lookup run each time rather than being cached.
            switch (NativeArchitecture)
            {
                case (Architecture.X86):
                    NativeMethods_X86.sapi_WriteBytes(
                        ref pBytes,
                        nBytes,
                        out pNumWritten,
                        writer);
                    break;
                case (Architecture.X64):
                    NativeMethods_X64.sapi_WriteBytes(
                        ref pBytes,
                        nBytes,
                        out pNumWritten,
                        writer);
                    break;
                case (Architecture.Arm):
                    NativeMethods_Arm.sapi_WriteBytes(
                        ref pBytes,
                        nBytes,
                        out pNumWritten,
                        writer);
                    break;
                case (Architecture.Arm64):
                    NativeMethods_Arm64.sapi_WriteBytes(
                        ref pBytes,
                        nBytes,
                        out pNumWritten,
                        writer);
                    break;
                // Any Architecture value without a matching helper folder ends here.
                default:
                    throw new PlatformNotSupportedException();
            }
        }

        /// <summary>
        /// Uses the same dispatch as sapi_WriteBytes. The event is passed by reference, and both
        /// out values come straight from the native function.
        /// </summary>
        internal static void sapi_GetEventInfo(
            ref Interop.SpeechLib.SPEVENT spEvent,
            out int offset,
            out int length)
        {
            switch (NativeArchitecture)
            {
                case (Architecture.X86):
                    NativeMethods_X86.sapi_GetEventInfo(
                        ref spEvent,
                        out offset,
                        out length);
                    break;
                case (Architecture.X64):
                    NativeMethods_X64.sapi_GetEventInfo(
                        ref spEvent,
                        out offset,
                        out length);
                    break;
                case (Architecture.Arm):
                    NativeMethods_Arm.sapi_GetEventInfo(
                        ref spEvent,
                        out offset,
                        out length);
                    break;
                case (Architecture.Arm64):
                    NativeMethods_Arm64.sapi_GetEventInfo(
                        ref spEvent,
                        out offset,
                        out length);
                    break;
                default:
                    throw new PlatformNotSupportedException();
            }
        }

        /// <summary>
        /// There is one nested class per folder because a DllImport library name must be a
        /// compile-time constant. Imports bind lazily on first call, so only the build for the
        /// running architecture is ever loaded.
        /// </summary>
        private static class NativeMethods_X86
        {
            /// <summary>
            /// This is a relative path that includes the architecture subfolder. If the binary is
            /// not found there, the first call into this class throws DllNotFoundException.
            /// </summary>
            private const string DllName = @"x86\SapiHelper.dll";

            [DllImport(DllName, EntryPoint = "sapi_WriteBytes", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sapi_WriteBytes(
                ref Byte pBytes,
                UInt32 nBytes,
                out UInt32 pNumWritten,
                fnWriteBytes writer);

            [DllImport(DllName, EntryPoint = "sapi_GetEventInfo", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sapi_GetEventInfo(
                ref Interop.SpeechLib.SPEVENT spEvent,
                out int offset,
                out int length);
        }

        private static class NativeMethods_X64
        {
            private const string DllName = @"x64\SapiHelper.dll";

            [DllImport(DllName, EntryPoint = "sapi_WriteBytes", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sapi_WriteBytes(
                ref Byte pBytes,
                UInt32 nBytes,
                out UInt32 pNumWritten,
                fnWriteBytes writer);

            [DllImport(DllName, EntryPoint = "sapi_GetEventInfo", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sapi_GetEventInfo(
                ref Interop.SpeechLib.SPEVENT spEvent,
                out int offset,
                out int length);
        }

        private static class NativeMethods_Arm
        {
            private const string DllName = @"arm\SapiHelper.dll";

            [DllImport(DllName, EntryPoint = "sapi_WriteBytes", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sapi_WriteBytes(
                ref Byte pBytes,
                UInt32 nBytes,
                out UInt32 pNumWritten,
                fnWriteBytes writer);

            [DllImport(DllName, EntryPoint = "sapi_GetEventInfo", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sapi_GetEventInfo(
                ref Interop.SpeechLib.SPEVENT spEvent,
                out int offset,
                out int length);
        }

        private static class NativeMethods_Arm64
        {
            private const string DllName = @"arm64\SapiHelper.dll";

            [DllImport(DllName, EntryPoint = "sapi_WriteBytes", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sapi_WriteBytes(
                ref Byte pBytes,
                UInt32 nBytes,
                out UInt32 pNumWritten,
                fnWriteBytes writer);

            [DllImport(DllName, EntryPoint = "sapi_GetEventInfo", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sapi_GetEventInfo(
                ref Interop.SpeechLib.SPEVENT spEvent,
                out int offset,
                out int length);
        }

        private static Architecture NativeArchitecture
        {
            get
            {
                // Non-Windows systems are rejected here, so the wrappers never reach the .dll
                // imports on them.
                if (!RuntimeInformation
                    .IsOSPlatform(OSPlatform.Windows))
                {
                    throw new PlatformNotSupportedException();
                }
                // The process architecture, not the OS architecture, picks the build. A 32-bit
                // process on 64-bit Windows therefore loads the x86 helper.
                return RuntimeInformation.ProcessArchitecture;
            }
        }

        /// <summary>
        /// The values 0, 1 and 2 are the origins for seeking from a stream's start, its current
        /// position and its end.
        /// </summary>
        internal static class STREAM_SEEK
        {
            public static readonly uint STREAM_SEEK_SET = 0;
            public static readonly uint STREAM_SEEK_CUR = 1;
            public static readonly uint STREAM_SEEK_END = 2;
        }
    }
}
