/*
 * Turns lists of command handlers into JSON and back. Json.NET type names are replaced by short
 * numeric codes through one shared binder, so every object's type is written as a code. On
 * reading, each code maps back to its type. Names outside the table are accepted only from this
 * assembly, and a rejected name makes the whole list come back empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.ObjectModel;
using Snap.Core.Commands;
using System;
using Snap.Core.Commands.AccessIt;
using Snap.Core.Commands.MessageWindow;
using Snap.Core.Common;
using Briteza.DataStructures;
using static Snap.Core.EntityModel.EntityModelTest;

namespace Snap.Core.EntityModel
{
	public class CommandSerializer
	{
		public class CommandInfo
		{
			public ObservableCollection<CommandHandler> Commands { get; set; }
			public string SerializedCommands { get; set; }
		}

		/// <summary>
		/// One shared instance serves writing, reading and GetValueForCommandType, so all three use
		/// the same code table.
		/// </summary>
		private static readonly CommandTypeSerializationBinder CommandTypeBinder = new CommandTypeSerializationBinder();

		public static string GetSerializedCommands(ObservableCollection<CommandHandler> commands)
		{
			// All writes a $type on every object and collection, including the root list, which
			// gets code "1".
			var serializationSettings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.All,
				SerializationBinder = CommandTypeBinder
			};
			return JsonConvert.SerializeObject(commands, serializationSettings);
		}

		private class CommandTypeSerializationBinder : DefaultSerializationBinder
		{
			/// <summary>
			/// A two-way table: Forward maps a code to a type for reading, and Reverse maps a type
			/// to its code for writing. Codes end up in stored JSON, so each existing code must
			/// keep its type, and no code or type may appear twice.
			/// </summary>
			private readonly Map<string, Type> _map = new Map<string, Type>();

			public CommandTypeSerializationBinder()
			{
				_map.Add("1", typeof(ObservableCollection<CommandHandler>));
				_map.Add("2", typeof(Link));
				_map.Add("3", typeof(DoMessage));
				_map.Add("4", typeof(GoBack));
				_map.Add("5", typeof(GoHome));
				_map.Add("6", typeof(OpenDashboard));
				_map.Add("7", typeof(SpeakSentence));
				_map.Add("8", typeof(SpeakMessageWindow));
				_map.Add("9", typeof(ClearMessageWindow));
				_map.Add("10", typeof(DeleteText));
				_map.Add("11", typeof(Share));
				_map.Add("12", typeof(FirstThen));
				_map.Add("13", typeof(MiniSchedule));
				_map.Add("14", typeof(Script));
				_map.Add("15", typeof(VisualTimer));
				_map.Add("16", typeof(SendIrSignal));
				_map.Add("17", typeof(OpenKeyboard));
				_map.Add("20", typeof(VolumeUp));
				_map.Add("21", typeof(VolumeDown));
				_map.Add("22", typeof(VolumeMute));
				_map.Add("23", typeof(LaunchStudentCenter));
				_map.Add("24", typeof(ReturnFromVisitCommand));
				_map.Add("25", typeof(ExtendVisitCommand));
				_map.Add("26", typeof(CancelVisitCommand));
				_map.Add("27", typeof(LaunchCommunicator));
				_map.Add("28", typeof(ConditionalNavigation));
				_map.Add("29", typeof(OpenWhiteboard));
				_map.Add("30", typeof(ToggleChatMode));
				_map.Add("31", typeof(SwitchPageSet));
				_map.Add("32", typeof(LaunchGrid));
				_map.Add("33", typeof(ShutdownDevice));
				_map.Add("34", typeof(RestartDevice));
				_map.Add("35", typeof(SleepDevice));
				_map.Add("36", typeof(AccessItSendKey));
				_map.Add("37", typeof(AccessItSendMove));
				_map.Add("38", typeof(AccessItSendClick));
				_map.Add("39", typeof(AccessItReset));
				_map.Add("40", typeof(AccessItSendMessageWindowText));
				_map.Add("41", typeof(AccessItSendButtonText));
				_map.Add("42", typeof(AccessItConnect));
				_map.Add("43", typeof(PauseAccessMethod));
				_map.Add("44", typeof(CopyMessageWindowToButton));
				_map.Add("45", typeof(EyeTrackerShowStatus));
				_map.Add("46", typeof(EyeTrackerCalibrate));
				_map.Add("47", typeof(PartnerWindowTogglePower));
				_map.Add("48", typeof(PartnerWindowBrightnessUp));
				_map.Add("49", typeof(PartnerWindowBrightnessDown));
				_map.Add("50", typeof(BehaviorSupportButtonData));
				_map.Add("51", typeof(ObservableCollection<BehaviorSupportButtonData>));
				_map.Add("52", typeof(ObservableCollection<CondtionalAction>));
				_map.Add("53", typeof(CondtionalAction));
				_map.Add("54", typeof(LaunchApplication));
				_map.Add("55", typeof(LaunchableWhitelistApplication));
				_map.Add("56", typeof(LaunchableStudentCenterApplication));
				_map.Add("57", typeof(LaunchableCustomApplication));
				_map.Add("58", typeof(SendGoogleAssistantCommand));
				_map.Add("59", typeof(ToggleFullScreen));
				_map.Add("60", typeof(FeedbackVolumeUp));
				_map.Add("61", typeof(FeedbackVolumeDown));
				_map.Add("62", typeof(FeedbackVolumeMute));
				_map.Add("63", typeof(SetAccessTime));
				_map.Add("64", typeof(SetVolume));
				_map.Add("65", typeof(CopyMessageWindowToClipboard));
				_map.Add("66", typeof(PasteClipboardIntoMessageWindow));
				_map.Add("67", typeof(OpenAtlasLibrary));
				_map.Add("68", typeof(OpenAtlasLibraryItem));
				_map.Add("69", typeof(OpenCurrentAtlasActivity));
				_map.Add("70", typeof(CutMessageWindowText));
				_map.Add("71", typeof(MoveCursor));
				_map.Add("72", typeof(SelectText));
				_map.Add("73", typeof(Bold));
				_map.Add("74", typeof(Italic));
				_map.Add("75", typeof(StopAllSound));
				_map.Add("76", typeof(LaunchableBoardmaker7StudentCenterApplication));
				_map.Add("77", typeof(ToggleDesktopAccess));
				_map.Add("78", typeof(UndoMessageWindow));
				_map.Add("79", typeof(RedoMessageWindow));
				_map.Add("80", typeof(Minimize));
				_map.Add("81", typeof(ToggleVocabularyPlanner));
				_map.Add("82", typeof(ChangeAccessMethod));
				_map.Add("83", typeof(PlayYouTubeVideo));
				_map.Add("84", typeof(VocabularyFinder));
				_map.Add("85", typeof(AccessItSendText));
				_map.Add("86", typeof(LaunchableShortcutsApplication));

				_map.Add("1000", typeof(SetGridCommand));
				_map.Add("1001", typeof(ChangeGridCommand));
				_map.Add("1002", typeof(CollectGarbageCommand));
				_map.Add("1003", typeof(DebugCommand));

				_map.Add("1004", typeof(ExitScanGroup));
			}

			public override Type BindToType(string assemblyName, string typeName)
			{
				try
				{
					// Any exception from the lookup sends the name to the fallback below.
					return _map.Forward[typeName];
				}
				catch (Exception)
				{
					// BindToName writes types outside the map under their full name (a recorded
					// message's SoundMetadata, for one), so those are read back, but only from this
					// assembly.
					if (assemblyName != typeof(CommandSerializer).Assembly.GetName().Name)
					{
						// Deserialization turns this exception into an empty command list.
						throw new JsonSerializationException($"Type '{typeName}' is not a known command type.");
					}

					return base.BindToType(assemblyName, typeName);
				}
			}

			public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
			{
				try
				{
					// A null assembly name makes the $type value just the code.
					assemblyName = null;
					typeName = _map.Reverse[serializedType];
				}
				catch (Exception)
				{
					// Types outside the table keep Json.NET's default full type and assembly
					// names.
					base.BindToName(serializedType, out assemblyName, out typeName);
				}
			}

			/// <summary>
			/// Gives the code that JSON uses for a command type, using the same table as writing.
			/// </summary>
			public string GetValueForType(Type commandType)
			{
				_map.TryGetValue(commandType, out var value);
				return value;
			}
		}

		public static ObservableCollection<CommandHandler> DeserializeCommandHandlers(string serializedCommands)
		{
			// Auto still honours every $type found in the JSON, so data written with All reads
			// back as the same types.
			var serializationSettings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto,
				SerializationBinder = CommandTypeBinder
			};

			try
			{
				return JsonConvert.DeserializeObject<ObservableCollection<CommandHandler>>(serializedCommands, serializationSettings);
			}
			catch (JsonSerializationException)
			{
				// Only JsonSerializationException, such as the binder's rejection of an unknown
				// type, becomes an empty list; other exceptions, for example from malformed JSON,
				// reach the caller.
				return new ObservableCollection<CommandHandler>();
			}
		}

		/// <summary>
		/// Looks the type up in the shared binder's table.
		/// </summary>
		public static string GetValueForCommandType(Type commandType)
		{
			return CommandTypeBinder.GetValueForType(commandType);
		}
	}
}
