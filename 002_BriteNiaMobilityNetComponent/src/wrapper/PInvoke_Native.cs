/*
 * Declares the managed entry points into the native synthesis library and its status codes. Every
 * import names BABILE_LIBRARY, which TTSEnumerator's resolver maps to the handle LibraryHelper
 * loads once an enumerator has been created. Several native functions are imported twice under
 * different managed signatures, so callers can pass pointers or integers to the same entry point.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BriteNia.MobilityNetComponent.wrapper
{
	public static class BABILE
	{
		/// <summary>
		/// Each value is a distinct power of two, so several can be combined with bitwise OR into
		/// one setting value.
		/// </summary>
		public const ushort BABIL_PARM_SEL_VAL_SYNCONPHONEMES = 1;
		public const ushort BABIL_PARM_SEL_VAL_MBR_SYNCONWORDS = 2;
		public const ushort BABIL_PARM_SEL_VAL_SYNCONBREATHG = 4;
		public const ushort BABIL_PARM_SEL_VAL_SYNCONSENTENCE = 8;
		public const ushort BABIL_PARM_SEL_VAL_SYNCONDURCALL = 16;
		public const ushort BABIL_PARM_SEL_VAL_SYNCONDIPHONES = 32;
		/// <summary>
		/// ImportResolver compares library names against this constant, so both the imports and the
		/// resolver change together if it is edited.
		/// </summary>
		public const string BABILE_LIBRARY = "babile_.dll";

		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_getVersion")]
		public static extern IntPtr BABILE_getVersion();
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_getVersionEx")]
        public static extern IntPtr BABILE_getVersionEx(IntPtr lpBabil, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szVoice, short size);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_getError")]
        public static extern BABILE_ERROR BABILE_getError(IntPtr lpBabil, [Out]out uint mbrError,[Out] out uint nlpError);
		/// <summary>
		/// The text is marshaled as an ANSI string and the output goes into a byte buffer.
		/// BABILE_readTextShort uses the same native function but takes the text as a raw pointer
		/// and a 16-bit buffer. Both report a count through samples.
		/// </summary>
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_readText")]
        public static extern Int32 BABILE_readText(IntPtr lpBabil, [MarshalAs(UnmanagedType.LPStr), In] string  lpszText, [In, Out] Byte[]  lpBuffer, uint  nbWanted, [Out] out uint  samples);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_readText")]
		public static extern Int32 BABILE_readTextShort(IntPtr lpBabil, [In] IntPtr lpszText, [In, Out] Int16[] lpBuffer, uint nbWanted, [Out] out uint samples);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_reset")]
        public static extern BABILE_ERROR BABILE_reset(IntPtr lpBabil);
		/// <summary>
		/// The getSetting and setSetting overload pairs each share one native function. Use the
		/// IntPtr form for pointer-sized values and the Int32 form for integers, because the
		/// marshaled width differs in 64-bit processes.
		/// </summary>
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_getSetting")]
        public static extern BABILE_ERROR BABILE_getSetting(IntPtr lpBabil, [In] BABILE_Param iBabilParam, [Out] out IntPtr piValue);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_getSetting")]
		public static extern BABILE_ERROR BABILE_getSetting(IntPtr lpBabil, [In] BABILE_Param iBabilParam, [Out] out Int32 piValue);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_setSetting")]
		public static extern BABILE_ERROR BABILE_setSetting(IntPtr lpBabil, [In] BABILE_Param iBabilParam, IntPtr iValue);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_setSetting")]
		public static extern BABILE_ERROR BABILE_setSetting(IntPtr lpBabil, [In] BABILE_Param iBabilParam, Int32 iValue);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_setDefaultParams")]
        public static extern BABILE_ERROR BABILE_setDefaultParams(IntPtr lpBabil);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_resetError")]
        public static extern void BABILE_resetError(IntPtr lpBabil);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_getLanguage")]
        public static extern BABILE_LANGUAGE_CODE BABILE_getLanguage(IntPtr lpBabil);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_freeEx")]
		public static extern void BABILE_freeEx(IntPtr bab);
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_unload")]
		public static extern void BABILE_unload(IntPtr bab, IntPtr pdata);

		/// <summary>
		/// Writes a handle and a data pointer through out parameters, the same pair of IntPtr types
		/// BABILE_unload accepts. The callback is marshaled as a raw function pointer, so the
		/// caller must keep the delegate referenced as long as native code may call it, or the
		/// garbage collector can reclaim it.
		/// </summary>
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_load")]
		public static extern BABILE_ERROR BABILE_load([Out] out IntPtr handle, [Out] out IntPtr pdata, [MarshalAs(UnmanagedType.LPStr), In] string inifile, [In] uint uid, [In] uint password, [MarshalAs(UnmanagedType.LPStr), In] string license, [MarshalAs(UnmanagedType.FunctionPtr)] BB_pMarkCallback ctx);
		/// <summary>
		/// The StringBuilder is passed in and out, so the caller must give it enough Capacity
		/// before the call for the native side to write into.
		/// </summary>
		[DllImport(BABILE_LIBRARY, CharSet = CharSet.Ansi, BestFitMapping = true, EntryPoint = "BABILE_checkVoice")]
		public static extern BABILE_ERROR BABILE_checkVoice([In] string inifile, out uint voiceUID, out uint voicePassword, [In,Out] StringBuilder voiceLicence);


	}

	/// <summary>
	/// E_BABILE_NOERROR is 0, every negative member has an E_ prefix and the three positive members
	/// have a W_ prefix, so testing the sign separates errors from warnings.
	/// </summary>
	public enum BABILE_ERROR
	{
		E_BABILE_NOANNTTS = -51,
		E_BABILE_ANNERROR = -50,
		E_BABILE_ANNINITERROR = -49,
		E_BABILE_NOVALIDSYNTH = -48,
		E_BABILE_COLINITERROR = -47,
		E_BABILE_NOCOLIBRI = -46,
		E_BABILE_COLERROR = -45,
		E_BABILE_NLPERROR = -44,
		E_BABILE_NOMBR = -43,
		E_BABILE_PHONBUFERROR = -42,
		E_BABILE_SYNTHESIZESF = -41,
		E_BABILE_LICENSE = -34,
		E_BABILE_NOSEL = -33,
		E_BABILE_SELERROR = -32,
		E_BABILE_SELINITERROR = -31,
		E_BABILE_DICT_EXIST = -30,
		E_BABILE_PHOSTRPROGRESSERROR = -29,
		E_BABILE_MBRERROR = -28,
		E_BABILE_NLPINITERROR = -27,
		E_BABILE_MBRINITERROR = -26,
		E_BABILE_NULLARG = -25,
		E_BABILE_VALUEOUTOFBOUNDS = -24,
		E_BABILE_NODICT = -23,
		E_BABILE_NODBA = -22,
		E_BABILE_NOTIMPLEMENTED = -21,
		E_BABILE_DICT_NOENTRY = -20,
		E_BABILE_DICT_READ = -19,
		E_BABILE_DICT_WRITE = -18,
		E_BABILE_DICT_OPEN = -17,
		E_BABILE_BADPHO = -16,
		E_BABILE_FILEOPEN = -15,
		E_BABILE_FILEWRITE = -14,
		E_BABILE_INVALIDTAG = -13,
		E_BABILE_NONLP = -12,
		E_BABILE_THREADERROR = -11,
		E_BABILE_NOTVALIDPARAMETER = -10,
		E_BABILE_NOREGISTRY = -9,
		E_BABILE_REGISTRYERROR = -8,
		E_BABILE_PROCESSERROR = -7,
		E_BABILE_WAVEOUTNOTFREE = -6,
		E_BABILE_WAVEOUTWRITE = -5,
		E_BABILE_SPEAKERROR = -4,
		E_BABILE_ISPLAYING = -3,
		E_BABILE_MEMFREE = -2,
		E_BABILE_NOMEM = -1,
		E_BABILE_NOERROR = 0,
		W_BABILE_NOTPROCESSED = 1,
		W_BABILE_FORCEDTOFLUSH = 2,
		W_BABILE_NEEDMORE = 3,
	}
}
