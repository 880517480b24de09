/*
 * Decides whether any of several eye-tracking companion applications is present on the machine. It
 * checks for a per-user settings file, then for a folder under a program files directory, and
 * finally for matching display names in the machine-wide uninstall registry. The checks
 * short-circuit, so the registry scan runs only when both file-system checks fail.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Snap.Windows.WinUI.Common.EyeTracking
{
	internal static class FacDetection
	{
		public static bool IsFacInstalled()
		{
			// The file-system checks run first. The registry scan comes last and reopens the
			// uninstall key once for each candidate name until one matches.
			return DoEyeAssistSettingsExist() || DoTgisSettingsExist() ||
				   FacHelper.IsAnyInstalled(FacApplications());
		}

		/// <summary>
		/// Lazily concatenates three of the helper's name lists. IsAnyInstalled stops pulling names
		/// at the first match, so later lists may never be enumerated.
		/// </summary>
		private static IEnumerable<string> FacApplications()
		{
			foreach (var facApplication in FacHelper.Tgis) yield return facApplication;

			foreach (var facApplication in FacHelper.WindowsControl2) yield return facApplication;

			foreach (var facApplication in FacHelper.TobiiExperience) yield return facApplication;
		}

		private static bool DoEyeAssistSettingsExist()
		{
			return File.Exists(GetEyeAssistSettingsFilePath());
		}

		private static string GetEyeAssistSettingsFilePath()
		{
			return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Tobii Peltemex", "EyeAssist", "EyeAssist.Settings.xml");
		}

		private static bool DoTgisSettingsExist()
		{
			return Directory.Exists(GetTgisFolderPath());
		}

		private static string GetTgisFolderPath()
		{
			string programFiles;

			// On a 64-bit OS the ProgramFiles(x86) variable is read, so the folder is looked for
			// under the 32-bit program files directory. On a 32-bit OS plain ProgramFiles is used.
			if (System.Environment.Is64BitOperatingSystem)
				programFiles = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			else
				programFiles = System.Environment.GetEnvironmentVariable("ProgramFiles");

			return Path.Combine(programFiles, "Tobii Peltemex", "Gaze Interaction");
		}

		private static class FacHelper
		{
			private const string RegistryUninstallPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

			public static IEnumerable<string> Tgis { get; } = ["Tobii Peltemex Gaze Interaction Software", "Tobii Gaze Interaction Software"];

			public static IEnumerable<string> WindowsControl2 { get; } = ["Tobii Peltemex Windows Control"];

			public static IEnumerable<string> GazePoint { get; } = ["Tobii Peltemex Gaze Point"];

			public static IEnumerable<string> TETCore { get; } = ["Tobii Eye Tracking"];

			public static IEnumerable<string> TobiiExperience { get; } = ["Tobii Experience Software For Windows (PCEye5)", "Tobii Experience Software For Windows (I-Series)"];

			public static bool IsAnyInstalled(IEnumerable<string> applicationNames)
			{
				if (applicationNames != null)
					return applicationNames.Any(IsInstalled);

				return false;
			}

			/// <summary>
			/// Compares exactly, ignoring case, against each uninstall subkey's DisplayName value,
			/// so a name that is only a prefix of the installed one does not match. Blank input
			/// returns false without touching the registry.
			/// </summary>
			public static bool IsInstalled(string applicationName)
			{
				if (string.IsNullOrWhiteSpace(applicationName))
					return false;

				try
				{
					using (var registryKey = Registry.LocalMachine.OpenSubKey(RegistryUninstallPath))
					{
						if (registryKey == null)
							return false;

						foreach (var subKeyName in registryKey.GetSubKeyNames())
							using (var subKey = registryKey.OpenSubKey(subKeyName))
							{
								// Subkeys that fail to open, or that have no DisplayName value,
								// are skipped and the scan moves on.
								if (subKey?.GetValue("DisplayName") != null)
								{
									var installedApplication = subKey.GetValue("DisplayName")?.ToString();

									if (string.Equals(applicationName, installedApplication, System.StringComparison.OrdinalIgnoreCase))
										return true;
								}
							}
					}
				}
				catch
				{
					// ignore this since it could fail with a lot of different possible exceptions
				}

				return false;
			}
		}
	}
}
