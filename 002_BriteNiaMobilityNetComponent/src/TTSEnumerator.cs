/*
 * Locates the native speech library, finds installed voices on disk and hands an engine the voice
 * list and license key. Each constructor runs _Init. _Init registers the library folder, installs
 * ImportResolver once per process so each BABILE import is served from LibraryHelper's handle, and
 * probes BABILE_getVersion to set IsOK. Enumerate then walks DataFolders, pairing each .ini file
 * with the .inf file of the same base name and adding one VoiceInfo per voice to m_voices. Voices
 * and both GetVoiceDetail overloads read that list. CreateEngine passes it, with the OEM key
 * values, to a new TTS through EnumInfo.
 */
using BriteNia.MobilityNetComponent.wrapper;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime;

namespace BriteNia.MobilityNetComponent
{
    /// <summary>
    /// Data handed to a new TTS. The three OEM values are read from the enumerator's key when this
    /// object is built. Voices refers to the same list object as m_voices, so a later Enumerate
    /// call clears and refills the list the engine holds.
    /// </summary>
    internal class EnumInfo
    {
        public readonly SortedList<string, VoiceInfo> Voices;
        public readonly uint oemUID;
        public readonly uint oemPassword;
        public readonly string oemLicense;
        public EnumInfo(TTSEnumerator e) { Voices = e.m_voices;oemUID = e.oemUID; oemPassword = e.oemPassword; oemLicense = e.oemLicense; }
    }

    /// <summary>
    /// Interface to find / identify / enumerate TTS voices
    /// </summary>
    /// <example>
    /// TTSEnumerator e = new TTSEnumerator();
    /// int number = e.Enumerate();
    /// if (number == 0)
    /// {
    /// }
    /// else
    /// {
    ///     VoiceInfo voice = e.GetVoiceDetail(0); // retrieve voice information of first voice found
    /// }
    /// </example>
    public class TTSEnumerator
    {

        /// <summary>
        /// Shared by all instances, so only the first enumerator whose library folder registers
        /// installs the import resolver. Setting a second resolver for the same assembly would make
        /// SetDllImportResolver throw.
        /// </summary>
        static bool inited = false;
        /// <summary>
        /// Specify the path to the architecture dependent root folder, default to this assembly folder
        /// </summary>
        [Description("Specify the path to the architecture dependent root folder, default to this assembly folder")]
        public static string LibraryPath { get; set; } = "";
        /// <summary>
        /// True: when creating the enumerator, an exception will be thrown if the architure dependent library BabuwneDll.dll/BabilE*.dll cannot be found
        /// </summary>
        [Description("True: when creating the enumerator, an exception will be thrown if the architure dependent library BabuwneDll.dll/BabilE*.dll cannot be found")]
        public static bool ThrowIfNotFound { get; set; } = true;

        /// <summary>
        /// Runs before any member is used and replaces the empty default of LibraryPath. A caller
        /// who sets LibraryPath afterwards overrides it, and _Init reads the current value on each
        /// construction.
        /// </summary>
        static TTSEnumerator()
        {
            Assembly asm = typeof(TTSEnumerator).Assembly;
            // Location is empty for assemblies loaded from bytes or bundled into a single file, so
            // the current directory is used in that case.
            if (asm.Location != "")
            {
                // Uses the folder that holds this assembly; for example, a Location ending in
                // app\lib\Component.dll gives the app\lib folder.
                LibraryPath = Directory.GetParent(asm.Location).FullName;
            }
            else
            {
                LibraryPath = Directory.GetCurrentDirectory();
            }
        }

        /// <summary>
        /// MobilityNET version
        /// </summary>
        internal string VERSION = "DranoRixComponent_Version_14.005";
        /// <summary>
        /// Engine version
        /// </summary>
        internal string sdkversion = "14.0.00";
        /// <summary>
        /// Path to root folder NPS - librairies and core
        /// </summary>
        internal string RootFolder = "";

        /// <summary>
        /// Shared constructor step. It clears IsOK and sets it back to true only when the native
        /// library returns a version pointer. If registering the folder fails while ThrowIfNotFound
        /// is false, it returns early and the enumerator stays unusable: Enumerate returns 0 and
        /// CreateEngine returns null.
        /// </summary>
        internal void _Init()
        {
            IsOK = false;
            // Makes legacy Windows code pages available to Encoding.GetEncoding, which Enumerate
            // uses to read demo texts in a voice's CodePage. On .NET Core only a few encodings
            // exist without this provider.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            RootFolder = LibraryPath;
            if (!LibraryHelper.RegisterPath(RootFolder, ThrowIfNotFound))
            {
                return;
            }

            if(!inited)
            {
                // From here on, every DllImport of BABILE_LIBRARY in the wrapper assembly goes
                // through ImportResolver before the default probing.
                NativeLibrary.SetDllImportResolver(typeof(BABILE).Assembly, ImportResolver);
            }
            inited = true;
            // This is the first native call, so it is what triggers the resolver to load the
            // library. A zero pointer leaves IsOK false and throws only when ThrowIfNotFound is
            // set.
            if (BABILE.BABILE_getVersion() == IntPtr.Zero)
            {
                if (ThrowIfNotFound)
                {
                    throw new DllNotFoundException("Optimized Babile library not found");
                }
            }
            else
            {
                IsOK = true;
            }


        }

        /// <summary>
        /// Called by the runtime for each native library name the BABILE assembly needs. Only
        /// BABILE_LIBRARY is served, from the handle LibraryHelper keeps, and the library is loaded
        /// on first request. Returning IntPtr.Zero for any other name lets the runtime fall back to
        /// its normal search.
        /// </summary>
        private static IntPtr ImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            IntPtr handle = IntPtr.Zero;
            if (libraryName == BABILE.BABILE_LIBRARY)
            {
                if (LibraryHelper.hDll == IntPtr.Zero)
                {
                    LibraryHelper.Load();
                }
                return LibraryHelper.hDll;
            }
            return handle;
        }

        /// <summary>
        /// Starts true, but every constructor calls _Init, which resets it. It ends true only after
        /// BABILE_getVersion returns a non-zero pointer.
        /// </summary>
        public bool IsOK { get; internal set; } = true;

        /// <summary>
        /// oemkey is a concatenation of oemUID/oemPassword/oemLicence
        /// </summary>
        internal byte[] oemKey = new byte[1024];

        /// <summary>
        /// Folders that Enumerate searches recursively. The list starts empty, so callers must add
        /// folders before enumerating; folders that do not exist are skipped.
        /// </summary>
        public List<string> DataFolders = new List<string>();

        /// <summary>
        /// Voices keyed by the lower-case name value of their .inf file and kept sorted by the
        /// default string comparer. The indices used by GetVoiceDetail(int) and the order of Voices
        /// follow that sort.
        /// </summary>
        internal SortedList<string, VoiceInfo> m_voices = new SortedList<string, VoiceInfo>();

        public TTSEnumerator()
        {
            _Init();
            // No license data is supplied here, so the key buffer is only cleared.
            Array.Clear(oemKey, 0, oemKey.Length);
        }
        /// <summary>
        /// Initalize with license array, oemUid-oemPwd-Licence
        /// </summary>
        /// <param name="licensearray"></param>
        public TTSEnumerator(byte[] licensearray)
        {
            _Init();
            // The array is expected in key layout: UID in bytes 0-3, password in bytes 4-7, then
            // license text ending with a zero byte. An array longer than 1024 bytes gets a buffer
            // of exactly its length; a shorter one leaves the rest of the 1024 bytes zero.
            if (licensearray.Length > oemKey.Length)
            {
                oemKey = new byte[licensearray.Length];
            }
            licensearray.CopyTo(oemKey, 0);
        }

        /// <summary>
        /// Intialise with oemUID/oemPassword/oemLicence
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="password"></param>
        /// <param name="license"></param>
        public TTSEnumerator(uint uid, uint password,string license)
        {
            _Init();
            // Grows the key so the license and its zero terminator fit after the eight bytes of
            // UID and password; for example, a 20-character license needs 29 bytes. The oemLicense
            // setter repeats this check using the encoded byte count.
            if (oemKey.Length < 8 + license.Length + 1)
            {
                oemKey = new byte[8 + license.Length + 1];
            }
            // These setters write straight into oemKey; the values have no separate storage.
            oemUID = uid;
            oemPassword = password;
            oemLicense = license;
        }


        /// <summary>
        /// OEM/Reseller/Partner package UID (0 for standard version)
        /// </summary>

        public uint oemUID
        {
            // Copies bytes 0-3 of oemKey into a temporary array and converts them with
            // BitConverter, the same conversion the setter uses, so a stored value reads back
            // unchanged.
            get
            {
                byte[] a = new byte[4];
                Array.Copy(oemKey, 0, a, 0, 4);
                if (BitConverter.IsLittleEndian)
                {
                    a.Reverse();
                }

                return BitConverter.ToUInt32(a, 0);
            }
            // Writes the four bytes produced by BitConverter.GetBytes at offset 0, leaving the
            // password and license bytes untouched.
            set
            {
                byte[] a = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                {
                    a.Reverse();
                }
                a.CopyTo(oemKey, 0);
            }
        }
        /// <summary>
        /// Corresponding passwords (same as for voices)
        /// </summary>
        public uint oemPassword
        {
            // Same scheme as oemUID, over bytes 4-7.
            get
            {
                byte[] a = new byte[4];
                Array.Copy(oemKey, 4, a, 0, 4);
                if (BitConverter.IsLittleEndian)
                {
                    a.Reverse();
                }
                return BitConverter.ToUInt32(a, 0);
            }
            set
            {
                // Writes at offset 4, so the UID bytes and the license that starts at byte 8 are
                // untouched.
                byte[] a = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                {
                    a.Reverse();
                }
                a.CopyTo(oemKey, 4);
            }
        }
        /// <summary>
        /// Corresponding license (same as for voices)
        /// </summary>
        public string oemLicense
        {
            // The license starts at byte 8 and runs up to the first zero byte, decoded with
            // Encoding.Default (UTF-8 on .NET Core). The slice oemKey[8..] is a separate array, so
            // i counts from byte 8: with bytes A, B, C, 0 after the header, i is 3 and the result
            // is ABC.
            get
            {
                int i = Array.IndexOf(oemKey[8..], (byte)0);
                return Encoding.Default.GetString(oemKey, 8, i);
            }
            set
            {
                byte[] bytes = Encoding.Default.GetBytes(value);
                // Keeps at least one zero byte after the license. With the 1024-byte buffer, up to
                // 1015 bytes fit; a 1100-byte license resizes the buffer to 1109 bytes.
                if (bytes.Length > oemKey.Length - 9)
                {
                    Array.Resize(ref oemKey, 8 + bytes.Length + 1);
                }
                // Clears the whole old license area first, so a shorter new value is not followed
                // by leftover bytes of the previous one.
                Array.Clear(oemKey, 8, oemKey.Length - 8);
                bytes.CopyTo(oemKey, 8);
            }
        }


        /// <summary>
        /// Parses .inf values. UTF-8 or UTF8 gives code page 65001, a 0x prefix is read as
        /// hexadecimal (0x4E4 gives 1252), and anything else is read as decimal. Text that does not
        /// parse, or overflows Int32, yields 0 instead of throwing.
        /// </summary>
        internal int ToInt32(string s)
        {
            int i = 0;
            if (s == "UTF-8" || s == "UTF8")
            {
                return 65001;
            }
            try
            {
                if (s.StartsWith("0x"))
                {
                    i = Convert.ToInt32(s, 16);
                }
                else
                {
                    i = System.Convert.ToInt32(s);
                }
            }
            catch (Exception)
            {
            }
            return i;
        }

        /// <summary>
        /// Enumerate all voices, retrieve voice informations, and returns the number of detected voices
        /// </summary>
        /// <returns></returns>
        public int Enumerate()
        {
            // A failed initialisation returns 0 and leaves any previous list in place.
            if (!IsOK) return 0;

            m_voices.Clear();

            foreach (var df in DataFolders)
            {
                if (Directory.Exists(df))
                {
                    // Every .ini file anywhere under the folder is a candidate voice.
                    var files = Directory.EnumerateFiles(df, "*.ini", SearchOption.AllDirectories);
                    string txt = "";
                    foreach (string inif in files)
                    {
                        // The .ini is scanned only for tab-separated key and value lines. A TXT
                        // entry names the demo text file, relative to the .ini's folder, with
                        // surrounding quotes removed.
                        var lines = File.ReadAllLines(inif);
                        foreach (string line in lines)
                        {
                            string[] kv = line.Split('\t');
                            if (kv.Length >= 2)
                            {
                                string k = kv[0].Trim();
                                string v = kv[1].Trim().Trim('\"');

                                if (k == "TXT")
                                {
                                    txt = v;
                                }
                            }

                        }
                        // Replaces the last character of the path, so voice.ini is paired with
                        // voice.inf. An .ini without that companion file adds no voice.
                        var voif = inif.Substring(0, inif.Length - 1) + "f";
                        if (File.Exists(voif))
                        {
                            VoiceInfo voi = new VoiceInfo();
                            voi.DataPath = inif;
                            lines = File.ReadAllLines(voif);
                            foreach (string line in lines)
                            {
                                // The .inf uses key=value lines, and only the text between the
                                // first and second '=' is kept, trimmed and unquoted. Keys are
                                // case-sensitive: NAME fills VoiceName while name fills Name, and
                                // unknown keys are ignored.
                                string[] kv = line.Split('=');
                                if (kv.Length >= 2)
                                {
                                    string k = kv[0].Trim();
                                    string v = kv[1].Trim().Trim('\"');
                                    switch (k)
                                    {
                                        case "ISOCode": voi.IsoCode = v; break;
                                        case "NAME": voi.VoiceName = v; break;
                                        // Enum casts accept any integer, so an unlisted or
                                        // unparsable value gives a value that may match no named
                                        // member, rather than an error.
                                        case "age": voi.Age = (VoiceAge)ToInt32(v); break;
                                        case "charset": voi.CharSet = ToInt32(v); break;
                                        case "codepage": voi.CodePage = ToInt32(v); break;
                                        case "dataversion": voi.DataVersion = v; break;
                                        case "freq":
                                            // The file stores kHz codes matching
                                            // VoiceSamplingRate, which are expanded to Hz. The
                                            // codes 11, 22 and 44 map to 11025, 22050 and 44100,
                                            // and any other code falls back to 22050.
                                            switch (ToInt32(v))
                                            {
                                                case 6: voi.Frequency = 6000; break;
                                                case 8: voi.Frequency = 8000; break;
                                                case 11: voi.Frequency = 11025; break;
                                                case 16: voi.Frequency = 16000; break;
                                                case 22: voi.Frequency = 22050; break;
                                                case 32: voi.Frequency = 32000; break;
                                                case 44: voi.Frequency = 44100; break;
                                                case 48: voi.Frequency = 48000; break;
                                                default: voi.Frequency = 22050; break;
                                            }
                                            break;
                                        case "gender": voi.Gender = (VoiceGender)ToInt32(v); break;
                                        case "lang": voi.Language = v; break;
                                        case "languid": voi.LangUID = ToInt32(v); break;
                                        case "name": voi.Name = v; break;
                                        case "sublanguid": voi.SubLangUID = ToInt32(v); break;
                                        case "pitch": voi.Pitch = ToInt32(v); break;
                                        case "speaker": voi.Speaker = v; break;
                                        case "speed": voi.Speed = ToInt32(v); break;
                                        case "synth": voi.Synth = (VoiceSynth)ToInt32(v); break;
                                        case "type": voi.Type = ToInt32(v); break;
                                        case "vername": voi.VerName = v; break;
                                        case "version": voi.Version = v; break;
                                        default:
                                            break;
                                    }
                                }
                            }

                            // The demo text is read with the voice's CodePage. A missing text file
                            // or a missing TXT entry leaves DemoText empty.
                            if ((txt != "") && (voi.DataPath != null))
                            {
                                string txtfile = Path.Combine(Path.GetDirectoryName(voi.DataPath), txt);
                                if (File.Exists(txtfile))
                                {
                                    voi.DemoText = File.ReadAllText(txtfile, Encoding.GetEncoding(voi.CodePage));
                                }
                                else
                                {
                                    voi.DemoText = "";
                                }
                            }
                            else
                            {
                                voi.DemoText = "";
                            }
                            // The first voice found with a given name is kept and later duplicates
                            // are skipped. This includes further files with no name key, which all
                            // share the empty key.
                            if (!m_voices.ContainsKey(voi.Name))
                            {
                                m_voices.Add(voi.Name, voi);
                            }

                        }
                    }
                }

            }

            //Ending
            return m_voices.Count();
        }
        /// <summary>
        /// List of all detected voices
        /// </summary>
        public IList<string> Voices { get { return m_voices.Keys; } }
        /// <summary>
        /// Retrieve detailed information about a voice, using voice index
        /// </summary>
        /// <param name="voiceidx"></param>
        /// <returns></returns>
        public VoiceInfo GetVoiceDetail(int voiceidx)
        {
            // The index follows the sorted order of Voices. Anything outside 0 to Count-1 returns
            // null instead of throwing.
            if (voiceidx < 0 || voiceidx >= m_voices.Count())
            {
                return null;
            }

            return m_voices.Values[voiceidx];
        }
        /// <summary>
        /// Retrieve detailed information about a voice, using voice name
        /// </summary>
        /// <param name="voicename"></param>
        /// <returns></returns>
        public VoiceInfo GetVoiceDetail(string voicename)
        {
            // An unknown name returns null rather than throwing.
            if (m_voices.Keys.Contains(voicename))
            {
                return m_voices[voicename];
            }
            return null;
        }

        /// <summary>
        /// Retrieve engine version - the underlying native library 
        /// </summary>
        /// <returns></returns>
        public string GetEngineVersion()
        {
            // Marshal.PtrToStringAnsi returns null when the native call gives a zero pointer.
            return Marshal.PtrToStringAnsi(BABILE.BABILE_getVersion());
        }

        /// <summary>
        /// Retrieve software version - Release version of the C# library
        /// </summary>
        /// <returns></returns>
        public string GetSDKVersion()
        {
            // Returns the fixed sdkversion field, not a value from the native library.
            return sdkversion;
        }

        /// <summary>
        /// Create a TTS engine.
        /// </summary>
        /// <returns>TTS instance or null if not initialised</returns>
        public TTS CreateEngine()
        {
            // No engine is built unless the library loaded. The TTS receives the key values as
            // they are at this moment.
            if (!IsOK) return null;

            return new TTS(new EnumInfo(this));
        }
    }

}
