/*
 * Stores a reference to one Atlas library item and, when run from a button, opens it in that
 * button's page set. The reference is made of an id, a parent folder id, an item type, a name, a
 * utility flag and an optional thumbnail. Execute forces Use mode and then routes by item type.
 * Folders and activity sets open a folder page; activities open an activity page, or for utility
 * activities a utility page assigned to the page set. The name and thumbnail feed auto-population,
 * and the id alone decides validity.
 */
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.Atlas;
using Newtonsoft.Json;
using Snap.Core.Atlas;
using System;
using System.Diagnostics.CodeAnalysis;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Common;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
	/// <summary>
	/// OpenAtlasLibraryItem object, providing navigation to an item of the Atlas Library.
	/// </summary>
	[Command("OpenAtlasLibraryItemCmdNameKey", "OpenAtlasLibraryItemCmdDescKey", CommandCategoryType.BoardmakerActivities, false, CommandScope.System)]
	public class OpenAtlasLibraryItem : CommandHandler<Button>, ICommandFlagsProvider, IButtonAutoPopulator
	{
		#region Private Constants
		/// <summary>
		/// The symbol ID of the default symbol.
		/// </summary>
		static int DefaultSymbolId = 19348;
		#endregion

		#region Fields
		/// <summary>
		/// The id starts at -1, which IsValid treats as no item; any id of 0 or more counts as
		/// valid.
		/// </summary>
		private long _id = -1;
		private long _parentFolderId;
		private AtlasLibraryItemType _libraryItemType;
		private string _name;
		private bool _isUtility;
		/// <summary>
		/// The thumbnail is excluded from JSON. After deserialization it is null, and
		/// auto-population then falls back to the default symbol.
		/// </summary>
		private IBritezaImage _thumbnailImage;

		#endregion


		#region Properties
		/// <inheritdoc />
		public override bool ExtendsVisitMode => false;

		/// <inheritdoc />
		public override bool ParticipatesInVisitMode => false;

		/// <summary>
		/// The ID of the Atlas library item.
		/// </summary>
		[CommandParameter("OpenAtlasLibraryCmdParamPageIdNameKey", "OpenAtlasLibraryCmdParamPageIdDescKey", CommandParameterEditorType.Int)]
		public long Id
		{
			get => _id;
			set
			{
				if (_id == value)
				{
					return;
				}

				_id = value;

				OnPropertyChanged(nameof(Id));
			}
		}

		/// <summary>
		/// ParentFolderId object property.
		/// </summary>
		public long ParentFolderId
		{
			get => _parentFolderId;
			set
			{
				if (_parentFolderId == value)
				{
					return;
				}

				_parentFolderId = value;

				OnPropertyChanged(nameof(ParentFolderId));
			}
		}

		/// <summary>
		/// LibraryItemType object property.
		/// </summary>
		public AtlasLibraryItemType LibraryItemType
		{
			get => _libraryItemType;
			set
			{
				if (_libraryItemType == value)
				{
					return;
				}

				_libraryItemType = value;

				OnPropertyChanged(nameof(LibraryItemType));
			}
		}

		/// <summary>
		/// Name object property.
		/// </summary>
		public string Name
		{
			get => _name;
			set
			{
				// The comparison is ordinal, so a rename that only changes case counts as a
				// change.
				if (string.Equals(_name, value, StringComparison.Ordinal))
				{
					return;
				}

				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		/// <summary>
		/// The IsUtility object property.
		/// </summary>
		public bool IsUtility
		{
			get => _isUtility;
			set
			{
				if (_isUtility == value)
				{
					return;
				}

				_isUtility = value;
				OnPropertyChanged(nameof(IsUtility));
			}
		}

		/// <summary>
		/// Thumbnail image object property.
		/// </summary>
		[JsonIgnore]
		public IBritezaImage ThumbnailImage
		{
			get => _thumbnailImage;
			set
			{
				if (Equals(_thumbnailImage, value))
				{
					return;
				}

				_thumbnailImage = value;
				OnPropertyChanged(nameof(ThumbnailImage));
			}
		}
		#endregion

		#region ICommandFlagsProvider

		/// <inheritdoc />
		public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
		{
			// With no thumbnail set, the page set's image for DefaultSymbolId is returned instead.
			return ThumbnailImage ?? pageSet.GetImage(0, DefaultSymbolId);
		}

		/// <inheritdoc />
		public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
		{
			// The result is null when Name was never set.
			return Name;
		}

		/// <inheritdoc />
		public ButtonCommandFlags CommandFlags => ButtonCommandFlags.AtlasIcon;
		#endregion

		#region CommandHandler
		/// <inheritdoc />
		public override bool WillChangeScreen(Button button)
		{
			return true;
		}

		/// <inheritdoc />
		public override void DeepCopyParameters(CommandHandler dstCommandHandler)
		{
			var dstOpenAtlasLibraryItemCommand = dstCommandHandler as OpenAtlasLibraryItem;
			if (dstOpenAtlasLibraryItemCommand == null)
			{
				return;
			}

			dstOpenAtlasLibraryItemCommand.Id = Id;
			dstOpenAtlasLibraryItemCommand.ParentFolderId = ParentFolderId;
			dstOpenAtlasLibraryItemCommand.LibraryItemType = LibraryItemType;
			dstOpenAtlasLibraryItemCommand.Name = Name;
			dstOpenAtlasLibraryItemCommand.IsUtility = IsUtility;
			// The thumbnail is deep-copied and cast back to IBritezaImage; a null thumbnail copies
			// as null.
			dstOpenAtlasLibraryItemCommand.ThumbnailImage = (IBritezaImage)ThumbnailImage?.DeepCopy();
		}

		/// <inheritdoc/>
		public override bool IsValid(IPageSet pageSet)
		{
			return Id > -1;
		}

		/// <inheritdoc />
		public override bool Equals(CommandHandler other)
		{
			var otherBehaviorHandler = other as OpenAtlasLibraryItem;
			if (otherBehaviorHandler == null)
			{
				return false;
			}

			// ThumbnailImage is not part of equality, and the two-argument string.Equals compares
			// Name ordinally. Two references to the same item that differ only in thumbnail are
			// therefore equal.
			return Id == otherBehaviorHandler.Id &&
				   ParentFolderId == otherBehaviorHandler.ParentFolderId &&
				   LibraryItemType == otherBehaviorHandler.LibraryItemType &&
				   string.Equals(Name, otherBehaviorHandler.Name) &&
				   IsUtility == otherBehaviorHandler.IsUtility;
		}

		/// <inheritdoc />
		public override void Execute(Button button)
		{
			var pageSet = button.Page.PageSet;

			if (pageSet.Mode != PageSetMode.Use)
			{
				pageSet.Mode = PageSetMode.Use;
			}

			// Folders and activity sets both open as folder pages keyed by the item id. Any type
			// other than these and Activity does nothing beyond the mode switch.
			if (LibraryItemType == AtlasLibraryItemType.Folder || LibraryItemType == AtlasLibraryItemType.ActivitySet)
			{
				pageSet.Navigator.GotoPage(new AtlasLibraryFolderPage(pageSet, Id, button.LanguageModel), false);
			}
			else if (LibraryItemType == AtlasLibraryItemType.Activity)
			{
				if (IsUtility)
				{
					// A utility cannot be opened while an activity page is current. The user gets
					// a notification instead, although the switch to Use mode above has already
					// happened.
					if (pageSet.Navigator.CurrentPage is AtlasLibraryActivityPage)
					{
						var notificationService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
						notificationService.QueueNotification(UINotification.Create(Strings.ActivityPopupFromActivityError));
						return;
					}

					// Utility activities bypass the navigator. A utility page is built from the
					// page set's user, the button's language model and the id, and is assigned to
					// AtlasUtilityPage.
					pageSet.AtlasUtilityPage = new AtlasUtilityPage(pageSet.User, button.LanguageModel, Id);
					return;
				}

				// Non-utility activities are created through the activity page's Factory method
				// and navigated to.
				pageSet.Navigator.GotoPage(AtlasLibraryActivityPage.Factory(pageSet, Id, button.LanguageModel), false);
			}
		}
		#endregion
	}
}
