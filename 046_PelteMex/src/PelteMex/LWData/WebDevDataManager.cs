/*
 * Holds the application's language data services as shared static state: user settings, usage
 * counts, spell checker, prediction engine, dictionary and language manager. Open, or OpenLite for
 * a reduced setup, must run first. Open records the file path service, copies design files into
 * the user folder and sets up the culture layer under a lock. It then loads core files through a
 * retry helper that restores a failed user file from the default data folder, and builds the
 * remaining services; Close releases them. The symbolate methods decide whether a word qualifies,
 * by part of speech or by word list, and pick symbol references from symbolate preferences,
 * inflected forms and the language manager, handing the whole call to a language model delegate
 * when one is set. Smaller helpers classify characters, clean file names and swap in new library
 * files by rebuilding the language manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Charity;
using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Interfaces;
using PelteMex.Prediction;
using Common.NetStandard.Extensions;

namespace PelteMex.LWData
{
	/// <summary>
	/// Chooses which words WordMatchesSymbolateType accepts. The part-of-speech values ask the
	/// active lemma manager, NonCommonWords tests against the built-in common word list, and the
	/// two list values test against the caller's word list, inflections included.
	/// </summary>
	public enum SymbolateWordType
	{
		/// <summary>
		/// use all the words on the page when choosing symbols
		/// </summary>
		All,
    
		/// <summary>
		/// use only nouns when choosing symbols
		/// </summary>
		Nouns,

		/// <summary>
		/// use only verbs when choosing symbols
		/// </summary>
		Verbs,

		/// <summary>
		/// use only adjectives when choosing symbols
		/// </summary>
		Adjectives,

		/// <summary>
		/// use only nouns, verbs and adjectives when choosing symbols
		/// </summary>
		ContentWords,

		/// <summary>
		/// use all words NOT on the common word list
		/// </summary>
		NonCommonWords,
    
		/// <summary>
		/// use only words from a custom list 
		/// </summary>
		WordsOnList,
    
		/// <summary>
		/// use all words EXCEPT those on a custom list 
		/// </summary>
		WordsNotOnList
	}

	/// <summary>
	/// Plain data holder pairing a word with three flags, all set once by the constructor.
	/// </summary>
	internal class WordCandidate
	{
		public string Word;
		public bool IsOpen;
		public bool IsUnknown;
		public bool IsCapitalized;
    
		public WordCandidate( string word, bool isOpen, bool isUnknown, bool isCap )
		{
			Word = word;
			IsOpen = isOpen;
			IsUnknown = isUnknown;
			IsCapitalized = isCap;
		}
	}

	/// <summary>
	/// Plain data holder pairing a phrase with a count and a proper-phrase flag, all set once by
	/// the constructor.
	/// </summary>
	internal class PhraseCandidate
	{
		public string Phrase;
		public int Count;
		public bool IsProper;
    
		public PhraseCandidate( string phrase, int count, bool isProper )
		{
			Phrase = phrase;
			Count = count;
			IsProper = isProper;
		}
	}

	/// <summary>
	/// provides central management for lightworks data
	/// </summary>
	public static class LWDataManager
	{
		#region Constants
		public const string RootSymbolCategory = "1c0b77a6-4a57-480c-8d55-0ffcfe4096eb";

		public const string ImportedTagLabel = "Imported";
		public const string ImportedSymbolsCategoryLabel = "Imported Symbols";
		public const string ImportedSymbolsCategory = "2372d66c-b357-478f-92ae-08bcdfc5da45";

		/// <summary>
		/// Set by Open from ApplicationDataPath. RecoverFile copies installed files out of this
		/// folder, so recovery depends on Open having reached that step.
		/// </summary>
		private static DirectoryInfo _defaultUserDirectory = null;

		#endregion

		#region Member Properties

		/// <summary>
		/// File names for data files. The usage file and the image cache name are joined to
		/// userPath, and the usage file is also the name listed in the recovery message. The
		/// heritage names are joined to ApplicationDataPath.
		/// </summary>
		const string usageName = "Usage.Counts";
		const string imgCacheName = "ImageCache.Data";
		const string heritageRecordingsName = "Recordings.Data";
		const string heritageName = "Heritage.Data";
		const string heritageDefinitionsName = "Definitions.Data";

		const string _currentUserFileSig = "MeMeMe.Me";
		/// <summary>
		/// CleanupFilename replaces each of these characters with '_', and HasIllegalFileChars
		/// looks for them. Both slashes and the colon are included, so the set is applied only to
		/// the file-name part of a path.
		/// </summary>
		const string _badFileChars = "*|\\/:\"<>?";

		/// <summary>
		/// Copied from WinUserPath during Open. LoadUsage and RecoverFile build their paths from
		/// it.
		/// </summary>
		private static string userPath;
		private static string _designUserPath;
		/// <summary>
		/// Open resets this to 0 every time, and IsPowerUser is true only for values above zero.
		/// </summary>
		private static int _privilegeLevel = 0;      // normal user

		static UserSettings settings;
		static UserSettings designSettings;
		static UsageCounts usage;
		static SpellChecker spellCheck;
		private static IAppMngr _appMngr;
		static ImageCacheManager imageCache;
		static PredictBoss predictBoss;
		static IDictionaryBoss heritageBoss;
		static LanguageBoss languageBoss;

		/// <summary>
		/// Only this property guards against a missing path service with ?., so it returns null
		/// before Open. The other path properties dereference _filePathService directly, and
		/// OpenLite never sets it.
		/// </summary>
		public static string ApplicationDataPath => _filePathService?.ApplicationDataPath;

		public static string UserPath => _filePathService.UserDataPath;

		public static string WinUserPath => _filePathService.UserDataPath;

		private static string DefaultUserDirectoryPath => _filePathService.ApplicationDataPath;

		public static string DesignUserPath => _designUserPath;

		public static IDictionaryBoss DictionaryManager => heritageBoss;

		public static LanguageBoss LanguageManager => languageBoss;

		/// <summary>
		/// Reads through LanguageManager, so it throws NullReferenceException while languageBoss is
		/// null, for example after Close.
		/// </summary>
		public static LemmaBoss ActiveLemmaBoss => LanguageManager.ActiveLemmaBoss;

		/// <summary>
		/// Replacing Settings here does not update DesignSettings, which keeps the object set
		/// during Open or OpenLite.
		/// </summary>
		public static UserSettings Settings
		{
			get => settings; 
			set => settings = value;
		}

		public static UserSettings DesignSettings => designSettings;

		public static UsageCounts Usage => usage;

		public static SpellChecker SpellCheck => spellCheck;

		public static ImageCacheManager ImageCache => imageCache;

		public static PredictBoss Predictor => predictBoss;

		public static LanguageID CurrentLanguageID => CultureBoss.CurrentLanguageID;

        public static int PrivilegeLevel => _privilegeLevel;

        public static bool IsPowerUser => _privilegeLevel > 0;

        /// <summary>
        /// Set only by Open, from its isTestBuild argument.
        /// </summary>
        public static bool IsTestBuild { get; private set; }


        public delegate void ProgressEventHandler(string message, string correlationId);

		public static event ProgressEventHandler ProgressHandler;

		/// <summary>
		/// Events are raised only for a non-empty correlationId, so a caller that passes null to
		/// Open gets no progress reports.
		/// </summary>
		public static void OnProgress(string message, string correlationId)
		{
			if (!string.IsNullOrEmpty(correlationId))
			{
				ProgressHandler?.Invoke(message, correlationId);
			}
		}

		#endregion

		#region Open/Close

		#region Utility methods

		/// <summary>
		/// Copies the installed Design folder into the user's Design folder without overwriting, so
		/// files already in the user copy are kept. _designUserPath must be set before this runs.
		/// </summary>
		private static bool InitDesignFiles()
		{
			return RecursiveFileCopy(Path.Combine(ApplicationDataPath, "Design"), _designUserPath, false);
		}

		/// <summary>
		/// Creates the destination first, even when the source is missing, and returns false only
		/// in that case. A file that fails to copy is skipped, which includes a file that already
		/// exists when overwrite is false. Any other exception is swallowed and the method still
		/// returns true, and results of the nested calls are not checked.
		/// </summary>
		private static bool RecursiveFileCopy(string sourceFolder, string destFolder, bool overwrite)
		{
			try
			{
				if (!Directory.Exists(destFolder))
				{
					Directory.CreateDirectory(destFolder);
				}

				if (!Directory.Exists(sourceFolder))
				{
					return false;
				}

				string[] files = Directory.GetFiles(sourceFolder);

				foreach (string file in files)
				{
					string name = Path.GetFileName(file);
					string dest = Path.Combine(destFolder, name);
						
					try
					{
						File.Copy(file, dest, overwrite);
					}
					catch
					{
					}
				}

				string[] folders = Directory.GetDirectories(sourceFolder);

				foreach (string folder in folders)
				{
					string name = Path.GetFileName(folder);
					string dest = Path.Combine(destFolder, name);
					RecursiveFileCopy(folder, dest, overwrite);
				}
			}
			catch
			{
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Minimal setup with English culture, shared settings, no prediction engine or spell
		/// checker, a DummyDictionary and a LanguageBoss built with a null extension. Setting
		/// _languageModelDelegate sends every symbolate lookup to the delegate. The file path
		/// service is not set, so path properties other than ApplicationDataPath throw afterwards.
		/// </summary>
		public static void OpenLite(IAppMngr appMgr, IUserSettingsProvider settingsProvider, ILanguageModelDelegate languageModelDelegate)
		{
			settings = new UserSettings(settingsProvider);
			designSettings = settings;

			CultureBoss.AppManager = appMgr;
			CultureBoss.Initialize(LanguageID.English);

			predictBoss = null;
			spellCheck = null;
			heritageBoss = new DummyDictionary();
			languageBoss = new LanguageBoss(null);
			languageBoss.LanguageModelDelegate = languageModelDelegate;
		    _languageModelDelegate = languageModelDelegate;
        }

		private static IFilePathService _filePathService;
		private static ILanguageModelDelegate _languageModelDelegate;

		/// <summary>
		/// Runs the startup steps in a fixed order. Most steps sit in their own try block, so an
		/// exception is written to the console and startup continues. Only OpenCoreDataFiles
		/// returning false makes Open call Close and return false. The spell checker, prediction
		/// and heritage steps are not wrapped, so their exceptions reach the caller.
		/// recoveryMessage stays null unless some file had to be recovered.
		/// </summary>
		public static bool Open(IAppMngr appMgr, IFilePathService filePathService, IUserSettingsProvider settingsProvider, out string recoveryMessage, string correlationId, bool isTestBuild)
		{
            _filePathService = filePathService;
		    IsTestBuild = isTestBuild;

            _appMngr = appMgr;

			settings = new UserSettings(settingsProvider);
			designSettings = settings;

			recoveryMessage = null;

			OnProgress("App Manager Design Path..", correlationId);
			// Must come before InitDesignFiles, which copies into this folder.
			_designUserPath = Path.Combine(WinUserPath, "Design");

			OnProgress("App Manager Create Default.User Path", correlationId);
			_defaultUserDirectory = new DirectoryInfo(DefaultUserDirectoryPath);

			try
			{
				OnProgress("Init Design Files", correlationId);
				InitDesignFiles();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Init Design Files:" + ex);
			}


			try
			{
				OnProgress("App Manager Discover Current User.", correlationId);
				userPath = WinUserPath;
			}
			catch (Exception ex)
			{
				Console.WriteLine("App Manager Discover Current User." + ex);
			}
			_privilegeLevel = 0;

			// The culture steps run under MyLock in this order: the app manager is assigned before
			// capabilities are set, and language initialization comes before LoadSettings.
			lock (MyLock)
			{
				try
				{
					OnProgress("App Manager Discover Culture Boss.", correlationId);
					CultureBoss.AppManager = appMgr;
				}
				catch (Exception ex)
				{
					Console.WriteLine("App Manager Discover Culture Boss:" + ex);
				}

				try
				{
					OnProgress("App Manager Discover Culture Boss Set Capabilities.", correlationId);
					CultureBoss.SetCapabilities(filePathService.LanguageFileProvider, userPath);
				}
				catch (Exception ex)
				{
					Console.WriteLine("Discover Culture Boss:" + ex);
				}

				try
				{
					OnProgress("App Manager Discover Culture Boss Initialize", correlationId);
					CultureBoss.Initialize(LanguageID.English);
				}
				catch (Exception ex)
				{
					Console.WriteLine("Discover Culture Boss:" + ex);
				}

				try
				{
					OnProgress("App Manager - Load Settings", correlationId);
					CultureBoss.LoadSettings();
				}
				catch (Exception ex)
				{
					Console.WriteLine("Load Settings:" + ex);
				}
			}

			try
			{
				OnProgress("App Manager - Font List Cache", correlationId);
			}
			catch (Exception ex)
			{
				Console.WriteLine("FontListCache Exception:" + ex);
			}

			try
			{
				OnProgress("App Manager - Open Core Data Files", correlationId);
				// A false result aborts startup and tears down whatever was opened so far. An
				// exception from the same call is only logged, and startup continues.
				if (!OpenCoreDataFiles(ref recoveryMessage))
				{
					Close();
					return false;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("OpenCoreDataFiles Exception:" + ex);
			}

			try
			{
				OnProgress("App Manager -Open Core Data Files", correlationId);

				// The usage file is loaded with recovery, so a failed first load replaces
				// Usage.Counts in the user folder with the installed copy and tries again.
				TryWithRecovery(usageName, LoadUsage, ref recoveryMessage);
			}
			catch (Exception ex)
			{
				Console.WriteLine("App Manager -Open Core Data Files:" + ex);
			}

			// don't try to recover these...
			OnProgress("Open Spell Checker", correlationId);
			spellCheck = new SpellChecker(filePathService.LanguageFileProvider);

			OnProgress("Open Prediction Engine...", correlationId);
			predictBoss = new PredictBoss();
			predictBoss.InitializeBasicPrediction(CultureBoss.GetPredictionPath(filePathService.LanguageFileProvider, null));

			OnProgress("Open Heritage Definition.", correlationId);
			var heritageDefinitionsPath = Path.Combine(ApplicationDataPath, heritageDefinitionsName);
			// The heritage dictionary is built only when the definitions file exists in the
			// application data folder. Otherwise a DummyDictionary is used, so DictionaryManager
			// has an object either way.
			if (File.Exists(heritageDefinitionsPath))
			{
				OnProgress("App Manager New Heritage Boss.", correlationId);
				heritageBoss = new HeritageBoss();

				OnProgress("App Manager Init Heritage Boss.", correlationId);
				heritageBoss.Initialize(
					heritageDefinitionsPath,
					Path.Combine(ApplicationDataPath, heritageRecordingsName));

			}
			else
			{
				heritageBoss = new DummyDictionary();
			}

			try
			{
				// The two player product types use ".plibrary" and turn on
				// UseLastFoundSymbolFolder, while all other products use ".library".
				// ReloadLibraryFiles repeats this choice, so the two places must be changed
				// together.
				var ext = ".library";
				if (appMgr.Product == ProductType.AtlasPlayer || appMgr.Product == ProductType.RubiconPlayer)
				{
					ext = ".plibrary";
					SymbolDataManager.UseLastFoundSymbolFolder = true;
				}

				OnProgress("App Manager New Language Boss.", correlationId);
				languageBoss = new LanguageBoss(ext);

				OnProgress("App Manager Init. Language Boss.", correlationId);
				languageBoss.Initialize(filePathService.SymbolFileProvider, filePathService.LanguageFileProvider, ext);
			}
			catch (Exception ex)
			{
				Console.WriteLine("App Manager -Open Core Data Files:" + ex);
			}

			return true;
		}

		/// <summary>
		/// Passes on the TryWithRecovery result for the image cache, including any recovery it
		/// performs under that file name.
		/// </summary>
		private static bool OpenCoreDataFiles(ref string recoveryMsg)
		{
			if (!TryWithRecovery(imgCacheName, LoadImageCache, ref recoveryMsg))
				return false;
			return true;
		}

		private static bool LoadImageCache()
		{
			return true;
		}

		/// <summary>
		/// Closes an earlier instance first, so a retry from TryWithRecovery does not leave two
		/// open. On failure it closes and clears the field before rethrowing, so TryWithRecovery
		/// sees the exception and Usage reads null.
		/// </summary>
		private static bool LoadUsage()
		{
			if (usage != null)
				usage.Close();

			try
			{
				usage = new UsageCounts();
				usage.Open(Path.Combine(userPath, usageName));
				return true;
			}
			catch
			{
				if (usage != null)
					usage.Close();

				usage = null;

				throw;
			}
		}

		/// <summary>
		/// A loader reports a bad file either by returning false or by throwing.
		/// </summary>
		private delegate bool DataFileLoader();

		const string _initialRecoveryMessage = "The following files were corrupt and repaired while loading.  You may want to restore from a previous backup.";

		/// <summary>
		/// Runs the loader once. On false or an exception it adds the file name to the message,
		/// restores the file with RecoverFile and runs the loader one more time, whatever
		/// RecoverFile returned. The second attempt runs inside finally, so an exception from
		/// RecoverFile or from the second run propagates to the caller. Example: Usage.Counts
		/// fails, then loads after recovery; the method returns true, but the message still names
		/// the file.
		/// </summary>
		private static bool TryWithRecovery(string fileName, DataFileLoader fn, ref string recoveryMsg)
		{
			bool retVal = true;

			try
			{
				if (fn() == false)
				{
					retVal = false;
				}
			}
			catch
			{
				retVal = false;
			}
			finally
			{
				if (retVal == false)
				{
					AddFileToRecoveryMsg(ref recoveryMsg, fileName);

					// file is bad and needs to be fixed.
					RecoverFile(userPath, fileName);

					// try once more, this guy should work
					if (fn() == true)
						retVal = true;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Same first attempt as TryWithRecovery. It returns false on either a false result or an
		/// exception, and leaves recoveryMsg and the file untouched.
		/// </summary>
		private static bool TryWithoutRecovery(string fileName, DataFileLoader fn, ref string recoveryMsg)
		{
			bool retVal = true;

			try
			{
				if (fn() == false)
				{
					retVal = false;
				}
			}
			catch
			{
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// Starts with the fixed header the first time a file is added. Example: null plus
		/// Usage.Counts gives the header followed by "\nUsage.Counts", and a second file goes on
		/// the next line.
		/// </summary>
		private static void AddFileToRecoveryMsg(ref string recoveryMsg, string fileName)
		{
			if (recoveryMsg == null)
				recoveryMsg = _initialRecoveryMessage;

			recoveryMsg = recoveryMsg + "\n" + fileName;
		}

		/// <summary>
		/// Keeps the failed user file as "&lt;name&gt;.bad", replacing any older .bad copy, then
		/// deletes it and copies in the installed file from the default directory. When no
		/// installed copy exists it returns false, and by then the user file is already gone, so
		/// only the .bad copy remains.
		/// </summary>
		private static bool RecoverFile(string path, string fileName)
		{
			// Check for existing badfile
			string newBadFile = Path.Combine(path, fileName + ".bad");
			// remove existing backup/.bad file if it exists
			if (File.Exists(newBadFile))
				File.Delete(newBadFile);

			// Copy current file to a ".bad" file
			string srcFile = Path.Combine(path, fileName);
			// Throws FileNotFoundException when the user file does not exist. That exception
			// propagates through TryWithRecovery's finally block.
			File.Copy(srcFile, newBadFile);

			// remove existing file so we can write the installed file.
			File.Delete(srcFile);

			// Copy installed file to new file
			string destFile = Path.Combine(_defaultUserDirectory.FullName, fileName);

			if (!File.Exists(destFile))
			{
				// Can't recover the file.  Try something else.
				return false;
			}

			try
			{
				File.Copy(destFile, srcFile);
			}
			catch
			{
				return false;
			}

			return true;
		}

		public static void Close()
		{
			Close(false);
		}

		public static void CloseDataFiles()
		{
			Close(true);
		}

		/// <summary>
		/// Closes each service that exists and clears its field, so a second call finds nulls and
		/// does nothing. The prediction engine is only dropped, with no Close call, and the
		/// settings objects are left in place.
		/// </summary>
		private static void Close(bool keepPageHistory)
		{
			{
				if (usage != null)
				{
					usage.Close();
					usage = null;
				}
				if (heritageBoss != null)
				{
					heritageBoss.Close();
					heritageBoss = null;
				}
				if (languageBoss != null)
				{
					languageBoss.Close();
					languageBoss = null;
				}
				if (spellCheck != null)
				{
					spellCheck.Close();
					spellCheck = null;
				}
				if (imageCache != null)
				{
					imageCache.Close();
					imageCache = null;
				}
				if (predictBoss != null)
				{
					predictBoss = null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Requires a successful Open and no Close since then, because both fields are dereferenced
		/// without a null check.
		/// </summary>
		public static void FlushAll()
		{
			usage.Flush();
			languageBoss.Flush();
		}

		/// <summary>
		/// Returns null for a null name or a missing user folder. Otherwise it creates the
		/// subfolder on demand, for example "Backups" becomes UserPath\Backups. Only IO and
		/// permission failures are turned into null; other exceptions, such as an invalid path,
		/// propagate.
		/// </summary>
		public static string UserSubpath(string pathName)
		{
			string fullPath = null;

			if (pathName == null || !Directory.Exists(UserPath))
				return null;

			fullPath = Path.Combine(UserPath, pathName);

			if (!Directory.Exists(fullPath))
			{
				// Nope, so try to create it
				try
				{
					DirectoryInfo di = Directory.CreateDirectory(fullPath);

					if (di == null)
						return null;
				}
				catch (IOException)			// we couldn't create the folder for some reason.
				{
					return null;
				}
				catch (UnauthorizedAccessException)			// we couldn't create the folder for some reason.
				{
					return null;
				}
			}

			return fullPath;
		}

		#region Symbolate

		/// <summary>
		/// An empty word never matches. The part-of-speech types also try a lowercased form of a
		/// capitalized word, and the list types compare inflected forms through WordsOnList. A null
		/// wordList makes WordsOnList false, so WordsNotOnList then accepts every word and
		/// WordsOnList accepts none.
		/// </summary>
		static bool WordMatchesSymbolateType(string word, SymbolateWordType wordsToSymbolate, List<string> wordList)
		{
			if (string.IsNullOrEmpty(word))
			{
				return false;
			}

			switch (wordsToSymbolate)
			{
				case SymbolateWordType.All:
					return true;

				case SymbolateWordType.Nouns:
					return (WordMatchesPOS(word, PartOfSpeech.Noun));

				case SymbolateWordType.Verbs:
					return (WordMatchesPOS(word, PartOfSpeech.Verb));

				case SymbolateWordType.Adjectives:
					return (WordMatchesPOS(word, PartOfSpeech.Adjective));

				case SymbolateWordType.ContentWords:
					return (WordMatchesPOS(word, PartOfSpeech.Noun) ||
						WordMatchesPOS(word, PartOfSpeech.Verb) ||
						WordMatchesPOS(word, PartOfSpeech.Adjective));

				case SymbolateWordType.NonCommonWords:
					return !(WordsOnList(word, CommonWordList()));

				case SymbolateWordType.WordsOnList:
					return (WordsOnList(word, wordList));

				case SymbolateWordType.WordsNotOnList:
					return !(WordsOnList(word, wordList));
			}

			return false;
		}

		/// <summary>
		/// Built by BuildCommonWords on the first call to CommonWordList and reused after that.
		/// </summary>
		static List<string> _commonWordList = null;
		/// <summary>
		/// Guards the CultureBoss setup steps in Open.
		/// </summary>
		private static readonly object MyLock = new object();

		static List<string> CommonWordList()
		{
			if (_commonWordList == null)
			{
				_commonWordList = BuildCommonWords();
			}

			return _commonWordList;
		}

		/// <summary>
		/// The source for the NonCommonWords filter. Entries are lowercased when the list is built,
		/// so "I" is stored as "i".
		/// </summary>
		static string[] _commonWords =
		{
			"a",
			"about",
			"after",
			"again",
			"all",
			"always",
			"am",
			"an",
			"and",
			"any",
			"are",
			"around",
			"as",
			"ask",
			"at",
			"ate",
			"away",
			"be",
			"because",
			"been",
			"before",
			"best",
			"better",
			"big",
			"black",
			"blue",
			"both",
			"bring",
			"brown",
			"but",
			"buy",
			"by",
			"call",
			"came",
			"can",
			"carry",
			"clean",
			"cold",
			"come",
			"could",
			"cut",
			"did",
			"do",
			"does",
			"done",
			"don\u0092t",
			"down",
			"draw",
			"drink",
			"eat",
			"eight",
			"every",
			"fall",
			"far",
			"fast",
			"find",
			"first",
			"five",
			"fly",
			"for",
			"found",
			"four",
			"from",
			"full",
			"funny",
			"gave",
			"get",
			"give",
			"go",
			"goes",
			"going",
			"good",
			"got",
			"green",
			"grow",
			"had",
			"has",
			"have",
			"he",
			"help",
			"her",
			"here",
			"him",
			"his",
			"hold",
			"hot",
			"how",
			"hurt",
			"I",
			"if",
			"in",
			"into",
			"is",
			"it",
			"its",
			"jump",
			"just",
			"keep",
			"kind",
			"know",
			"laugh",
			"let",
			"light",
			"like",
			"little",
			"live",
			"long",
			"look",
			"made",
			"make",
			"many",
			"may",
			"me",
			"much",
			"must",
			"my",
			"myself",
			"never",
			"new",
			"no",
			"not",
			"now",
			"of",
			"off",
			"old",
			"on",
			"once",
			"one",
			"only",
			"open",
			"or",
			"our",
			"out",
			"over",
			"own",
			"pick",
			"play",
			"please",
			"pretty",
			"pull",
			"put",
			"ran",
			"read",
			"red",
			"ride",
			"right",
			"round",
			"run",
			"said",
			"saw",
			"say",
			"see",
			"seven",
			"shall",
			"she",
			"show",
			"sing",
			"sit",
			"six",
			"sleep",
			"small",
			"so",
			"some",
			"soon",
			"start",
			"stop",
			"take",
			"tell",
			"ten",
			"thank",
			"that",
			"the",
			"their",
			"them",
			"then",
			"there",
			"these",
			"they",
			"think",
			"this",
			"those",
			"three",
			"to",
			"today",
			"together",
			"too",
			"try",
			"two",
			"under",
			"up",
			"upon",
			"us",
			"use",
			"very",
			"walk",
			"want",
			"warm",
			"was",
			"wash",
			"we",
			"well",
			"went",
			"were",
			"what",
			"when",
			"where",
			"which",
			"white",
			"who",
			"why",
			"will",
			"wish",
			"with",
			"work",
			"would",
			"write",
			"yellow",
			"yes",
			"you",
			"your"
		};


		/// <summary>
		/// Lowercases each entry so it compares with the lowercased candidates in WordsOnList.
		/// </summary>
		static List<string> BuildCommonWords()
		{
			List<string> commonWords = new List<string>();

			for (int n = 0; n < _commonWords.Length; n++)
			{
				commonWords.Add(_commonWords[n].ToLowerInvariant());
			}

			return commonWords;
		}

		/// <summary>
		/// Returns true if the given word is on the word list.  The word list will be expanded to include each word's 
		/// set of inflections.  the candidate word will also be expanded to include each of its inflections.  
		/// If any expanded word matches any other, the function will return true.
		/// </summary>
		/// <param name="word"></param>
		/// <param name="wordList"></param>
		/// <returns></returns>
		static bool WordsOnList(string word, List<string> wordList)
		{
			if (wordList == null)
			{
				return false;
			}

			// First pass: an exact, case-insensitive comparison against each list entry, which
			// needs no lemma lookup. The word must not be null; WordMatchesSymbolateType rejects
			// null and empty words before calling this.
			string wordLC = word.ToLowerInvariant();
			foreach (string cw in wordList)
			{
				if (wordLC == cw.ToLowerInvariant())
				{
					return true;
				}
			}

			// see if there is a match with inflections 
			List<string> formList = new List<string>();
			// When the lemma manager returns no forms, the word itself is the only candidate.
			AddFormsFromWord(ref formList, word);
			if (formList.Count == 0)
			{
				formList.Add(word.ToLowerInvariant());
			}

			// generate a list of word list candidates and their inflections
			List<string> wordListCandidates = new List<string>();
			// Each call expands every list entry again through the lemma manager, so the cost
			// grows with the list length. An entry with no inflected forms adds nothing here, but
			// the first pass has already compared it.
			foreach (string wlc in wordList)
			{
				// add all forms of the list candidate to the list
				AddFormsFromWord(ref wordListCandidates, wlc.ToLowerInvariant());
			}

			// now search for a match 
			foreach (string f in formList)
			{
				string fLC = f.ToLowerInvariant();
				foreach (string wlc in wordListCandidates)
				{
					if (fLC == wlc.ToLowerInvariant())
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Appends each form in lowercase. A null result from the lemma manager adds nothing.
		/// </summary>
		static void AddFormsFromWord(ref List<string> formList, string word)
		{
			// get all the words
			List<string> wlFormList = ActiveLemmaBoss.GetAllInflectedForms(word);

			if (wlFormList != null)
			{
				// put forms into the list
				foreach (string f in wlFormList)
				{
					formList.Add(f.ToLowerInvariant());
				}
			}
		}

		/// <summary>
		/// Example: "Run" at the start of a sentence. If the literal form has no verb entry, "run"
		/// is tried next.
		/// </summary>
		static bool WordMatchesPOS(string word, PartOfSpeech partOfSpeech)
		{
			// start by looking at the word as is
			if (WordMatchesPOSLiteral(word, partOfSpeech))
			{
				return true;
			}

			// see if there are other possibilities
			if (CultureBoss.IsCapitalized(word))
			{
				// it's capitalized.  Try it in lower case
				if (WordMatchesPOSLiteral(Uncapitalize(word), partOfSpeech))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns false when no lemma manager is active. Otherwise it matches when any root entry
		/// returned for the word has the requested part of speech.
		/// </summary>
		public static bool WordMatchesPOSLiteral(string word, PartOfSpeech partOfSpeech)
		{
			if (LanguageManager.ActiveLemmaBoss == null)
			{
				return false;
			}

			List<Parteme> pList = LanguageManager.ActiveLemmaBoss.GetRootPartemeList(word, false);
			foreach (Parteme p in pList)
			{
				if (p.POS == partOfSpeech)
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Without a delegate, it starts from the best list, or an empty list when there is none.
		/// It adds additionalSymbolRef unless an entry already has the same identifier, ignoring
		/// case, and then appends a blank SymbolReference unless the list already contains one.
		/// Example: the lookup finds A and B, and the extra ref is "a"; the result is A, B plus a
		/// blank entry.
		/// </summary>
		public static List<SymbolReference> GetSymbolRefListForSymbolate(string word, SymbolReference additionalSymbolRef, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			if (_languageModelDelegate != null)  return _languageModelDelegate.GetSymbolRefListForSymbolate(word, additionalSymbolRef, mediaCacheManager);

            var symbolRefList = GetBestSymbolRefList(word, mediaCacheManager);
			if (symbolRefList == null)
			{
				symbolRefList = new List<SymbolReference>();
			}

			// see if we need to add the additional symbol ref
			if (additionalSymbolRef != null)
			{
				bool foundAdditional = false;
				foreach (var symbolRef in symbolRefList)
				{
					if (String.Equals(symbolRef.Identifier, additionalSymbolRef.Identifier, StringComparison.OrdinalIgnoreCase))
					{
						foundAdditional = true;
						break;
					}
				}

				if (!foundAdditional)
				{
					symbolRefList.Add(additionalSymbolRef);
				}
			}

			// check for a blank symbol
			var hasBlankSymbol = false;
			foreach (var symbolRef in symbolRefList)
			{
				if (symbolRef.HasBlankSymbol)
				{
					hasBlankSymbol = true;
					break;
				}
			}

			if (!hasBlankSymbol)
			{
				// add the blank symbol
				symbolRefList.Add(new SymbolReference());
			}

			return symbolRefList;
		}

		/// <summary>
		/// Trims spaces, line breaks, tabs and the punctuation shown from both ends, so "Dog!\n"
		/// becomes "Dog". An empty result or a word rejected by the filter gives null. The
		/// delegate, when set, receives the untrimmed word.
		/// </summary>
		public static SymbolReference GetBestSymbolRef(string word, SymbolateWordType wordsToSymbolate, List<string> wordList, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
		    if (_languageModelDelegate != null)
                return _languageModelDelegate.GetBestSymbolRef(word, wordsToSymbolate, wordList, mediaCacheManager);

            char[] wordTrimCharacters = { ' ', '\n', '.', ',', '?', '!', '\r', '\t' };
			word = word.Trim(wordTrimCharacters);
			if (word.Length == 0)
			{
				return null;
			}

			if (!WordMatchesSymbolateType(word, wordsToSymbolate, wordList))
			{
				return null;
			}

			return GetBestSymbolRef(word, mediaCacheManager);
		}

		/// <summary>
		/// Search order: the preferences for the word and its inflected forms, then the same for
		/// the lowercased word when it is capitalized, then the language manager's exact match for
		/// the original word. Separate form lists keep the lowercase lookup from reusing the forms
		/// computed for the capitalized word.
		/// </summary>
		public static SymbolReference GetBestSymbolRef(string word, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			if (_languageModelDelegate != null)
                return _languageModelDelegate.GetBestSymbolRef(word, mediaCacheManager);

            if (string.IsNullOrEmpty(word))
            {
                return null;
            }

			List<string> formList = null;
			List<string> wordFormList = null;

			SymbolReference ret = GetBestSymbolRefFromPrefs(word, ref formList, mediaCacheManager);

			if (ret != null)
			{
				return ret;
			}

			if (CultureBoss.IsCapitalized(word))
			{
				ret = GetBestSymbolRefFromPrefs(Uncapitalize(word), ref wordFormList, mediaCacheManager);

				if (ret != null)
				{
					return ret;
				}
			}

			return LanguageManager.GetExactSymbolRef(word);
		}

		/// <summary>
		/// Uses the preference list first, with a lowercase retry for capitalized words. When
		/// preferences found something and SupplementWithSearch is off, only that list is returned.
		/// Otherwise the language manager's exact matches are appended unless an equivalent ref is
		/// already present. Example: prefs give [X], exact gives [X', Y] with X' equivalent to X,
		/// and the result is [X, Y].
		/// </summary>
		private static List<SymbolReference> GetBestSymbolRefList(string word, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			if (string.IsNullOrEmpty(word))
			{
				return null;
			}

			// first,  see if the word is on our list
			List<string> formList = null;
			List<string> wordFormList = null;

			List<SymbolReference> refList;
			refList = refList = GetBestSymbolRefListFromPrefs(word, ref formList, mediaCacheManager);

			if (refList == null || refList.Count == 0)
			{
				// check with inflections 
				if (CultureBoss.IsCapitalized(word))
				{
					refList = GetBestSymbolRefListFromPrefs(Uncapitalize(word), ref wordFormList, mediaCacheManager);
				}
			}

			if (refList == null || refList.Count == 0)
			{
				refList = new List<SymbolReference>();
			}
			else
			{
				if (CultureBoss.EffectiveSearchLanguage.SymbolatePrefs.SupplementWithSearch == false)
				{
					return refList;
				}
			}

			// Get all the symbols for the word.  
			List<SymbolReference> predefList = LanguageManager.GetExactSymbolRefList(word);

			if (predefList != null && predefList.Count > 0)
			{
				// add any missing symbols
				foreach (var symbolRef in predefList)
				{
					// see if the symbol is already in the list
					if (!refList.Exists((targetSymbolRef) => SymbolReference.AreEquivalent(symbolRef, targetSymbolRef)))
					{
						refList.Add(symbolRef);
					}
				}
			}

			return refList;

		}

		/// <summary>
		/// Fills formList only when the direct lookup misses. The list is stored in the caller's
		/// variable through ref, so a later call with the same variable skips the lemma lookup.
		/// Forms are tried in the order the lemma manager returns them, and the first hit wins.
		/// </summary>
		private static SymbolReference GetBestSymbolRefFromPrefs(string word, ref List<string> formList, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			SymbolatePrefs prefs = CultureBoss.EffectiveSearchLanguage.SymbolatePrefs;
			SymbolReference ret = prefs.GetSymbolRefFromPrefs(word, mediaCacheManager);
			if (ret != null)
			{
				return ret;
			}

			if (formList == null)
			{
				formList = ActiveLemmaBoss.GetAllInflectedForms(word);
			}

			if (formList == null)
			{
				return null;
			}

			foreach (string s in formList)
			{
				ret = prefs.GetSymbolRefFromPrefs(s, mediaCacheManager);
				if (ret != null)
				{
					return ret;
				}

			}

			return null;
		}

		private static List<SymbolReference> GetBestSymbolRefListFromPrefs(string word, ref List<string> formList, ProjectSys.MpsMediaCacheManager mediaCacheManager)
		{
			SymbolatePrefs prefs = CultureBoss.EffectiveSearchLanguage.SymbolatePrefs;
			// A non-null empty list from the preferences also ends the search here. The caller
			// treats an empty list as a miss and goes on to its lowercase retry.
			List<SymbolReference> ret = prefs.GetSymbolRefListFromPrefs(word, mediaCacheManager);
			if (ret != null)
			{
				return ret;
			}

			if (formList == null)
			{
				formList = ActiveLemmaBoss.GetAllInflectedForms(word);
			}

			if (formList == null)
			{
				return null;
			}

			foreach (string s in formList)
			{
				ret = prefs.GetSymbolRefListFromPrefs(s, mediaCacheManager);
				if (ret != null)
				{
					return ret;
				}

			}

			return null;
		}

		/// <summary>
		/// Lowercases the whole word, not just its first letter, so "USA" becomes "usa".
		/// </summary>
		private static string Uncapitalize(string word)
		{
			return word.ToLowerInvariant();
		}

		/// <summary>
		/// The culture's language is set before the language and spell-check services refresh, so
		/// they pick up the new setting. Both services must exist, which is not the case after
		/// OpenLite or Close.
		/// </summary>
		public static void ChangeLanguage(LanguageID languageId)
		{
			CultureBoss.CurrentLanguageID = languageId;
			languageBoss.UpdateLanguage();
			spellCheck.UpdateLanguage();
		}

		#endregion

		#region String/Character utilities

		/// <summary>
		/// Apostrophes and hyphens count as word characters, so "don't" and "well-known" stay
		/// single words.
		/// </summary>
		public static bool IsWordCharacter(char c)
		{
			return (char.IsLetter(c)) || (char.IsDigit(c)) || (c == '\'') || (c == '-');
		}

		public static bool IsWordCharacter(string c)
		{
			if (String.IsNullOrWhiteSpace(c))
			{
				return false;
			}

			// Letters and digits are tested on the first character only, but an apostrophe or
			// hyphen must be the whole string. So "ab" gives true, and "'s" gives false.
			return (char.IsLetter(c, 0)) || (char.IsDigit(c, 0)) || (c == "'") || (c == "-");
		}

		public static bool IsEndSentenceCharacter(char c)
		{
			return ((c == '.') || (c == '!') || (c == '?'));
		}

		public static bool IsEndSentenceCharacter(string c)
		{
			// The whole string must equal one mark, so "..." gives false.
			return ((c == ".") || (c == "!") || (c == "?"));
		}

		public static bool IsMidSentenceCharacter(char c)
		{
			return ((c == ',') || (c == ';'));
		}

		public static bool IsMidSentenceCharacter(string c)
		{
			return ((c == ",") || (c == ";"));
		}

		public static bool IsWhiteSpace(string s)
		{
			// Tests only the first character, so " x" counts as white space. Null and empty
			// strings give false.
			return !string.IsNullOrEmpty(s) && char.IsWhiteSpace(s, 0);
		}

		#endregion

		#region File IO

		/// <summary>
		/// removes invalid characters from a full path file name (we assume the string is full path with drive letter)
		/// </summary>
		public static string CleanupFilename(string filename)
		{
			// Null, empty and all-space input give an empty string.
			filename = filename?.Trim();
			if (filename == null || filename.Length == 0)
				return "";

			// A colon at index 1 of a string of three or more characters is kept as a drive
			// separator, and every other colon becomes '_'. Example: "C:\a:b.txt" becomes
			// "C:\a_b.txt", while "C:" becomes "C_".
			if (filename.Length < 3 || filename[1] != ':')
				filename = filename.Replace(':', '_');
			else
				filename = filename.Substring(0, 2) + filename.Substring(2).Replace(':', '_');

			// Only the file-name part is cleaned of the other bad characters, so the directory
			// separators survive. Example: "C:\docs\re?port.doc" becomes "C:\docs\re_port.doc".
			string fileName = Path.GetFileName(filename);
			string path = Path.GetDirectoryName(filename);

			string cleanedUpName = fileName;
			for (int i = 0; i < _badFileChars.Length; i++)
			{
				cleanedUpName = cleanedUpName.Replace(_badFileChars[i], '_');
			}

			return Path.Combine(path, cleanedUpName);
		}

		/// <summary>
		/// Checks if s contains invalid filename characters
		/// </summary>
		public static bool HasIllegalFileChars(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return false;
			}

			// Path separators are in the bad set, so any string containing a slash or backslash
			// gives true. This check therefore suits bare names, not full paths.
			for (int i = 0; i < _badFileChars.Length; i++)
			{
				if (s.IndexOf(_badFileChars[i]) >= 0)
				{
					return true;
				}
			}

			return false;
		}


		#endregion

		#region Reloading files in-flight

		/// <summary>
		/// Stuff that's not just about sym file reloading
		/// </summary>
		/// <param name="sourceLibraryFolderPath"></param>
		/// <param name="targetLibraryFolderPath"></param>
		public static void ReloadLibraryFiles(string sourceLibraryFolderPath, string targetLibraryFolderPath)
		{
			// close down all the object data file stuff
			languageBoss.Close();
			// The language manager stays null until the rebuild below finishes. If copying throws,
			// it stays null, and later uses of LanguageManager or ActiveLemmaBoss fail.
			languageBoss = null;

			var filePathService = _filePathService;

            try
			{
				// Move all the new symbols into the library folder
				foreach (string file in Directory.GetFiles(sourceLibraryFolderPath))
				{
					FileInfo fi = new FileInfo(file);
					// Copying with overwrite and then deleting the source acts as a move that
					// replaces any file of the same name in the target folder.
					File.Copy(fi.FullName, Path.Combine(targetLibraryFolderPath, fi.Name), true);
					File.Delete(fi.FullName);
				}

				var ext = ".library";
				if (_appMngr.Product == ProductType.AtlasPlayer || _appMngr.Product == ProductType.RubiconPlayer)
				{
					ext = ".plibrary";
					SymbolDataManager.UseLastFoundSymbolFolder = true;
				}

				// Reload
				languageBoss = new LanguageBoss(ext);
				languageBoss.Initialize(filePathService.SymbolFileProvider, filePathService.LanguageFileProvider, ext);
			}
			catch (Exception ex)
			{
				Console.WriteLine("LWDataManager - Reload Library Files:" + ex);
			}
		}	

		#endregion
	}
}
