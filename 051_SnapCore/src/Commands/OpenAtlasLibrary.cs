/*
 * Opens the Atlas library folder page with folder id 0 in the pressed button's page set, first
 * switching the page set to Use mode if it is in any other mode. The page is built with the
 * button's language model. The command has no parameters, always reports the Atlas icon flag, and
 * auto-populates with the localized command name and a fixed symbol id.
 */
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.Atlas;
using System.Diagnostics.CodeAnalysis;
using Snap.Core.Common;
using Briteza.LanguageModel.Core;
using Snap.Core.Locale;

namespace Snap.Core.Commands
{
	/// <summary>
	/// OpenAtlasLibrary object, providing navigation to the Atlas Library.
	/// </summary>
	[Command("OpenAtlasLibraryCmdNameKey", "OpenAtlasLibraryCmdDescKey", CommandCategoryType.BoardmakerActivities, false, CommandScope.System)]
	public class OpenAtlasLibrary : CommandHandler<Button>, ICommandFlagsProvider, IButtonAutoPopulator
	{
		#region Private Constants
		/// <summary>
		/// The symbol ID of the default symbol.
		/// </summary>
		static int DefaultSymbolId = 19348;
		#endregion

		#region Properties

		/// <inheritdoc />
		public override bool ExtendsVisitMode => false;

		/// <inheritdoc />
		public override bool ParticipatesInVisitMode => false;
		#endregion

		#region ICommandFlagsProvider

		/// <inheritdoc />
		public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
		{
			// OpenAtlasLibraryItem uses this same symbol id as its fallback image.
			return pageSet.GetImage(0, DefaultSymbolId);
		}

		public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
		{
			return Localizer.Instance.Localize(nameof(Strings.OpenAtlasLibraryCmdNameKey), languageModel.CultureInfo);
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
		}

		/// <inheritdoc />
		public override bool Equals(CommandHandler other)
		{
			return other is OpenAtlasLibrary;
		}

		/// <inheritdoc />
		public override void Execute(Button button)
		{
			var pageSet = button.Page.PageSet;

			// Use mode is forced before navigating, and the mode is written only when it differs
			// from Use.
			if (pageSet.Mode != PageSetMode.Use)
			{
				pageSet.Mode = PageSetMode.Use;
			}

			// Folder id 0 is fixed here, whereas OpenAtlasLibraryItem passes its stored Id to the
			// same constructor.
			pageSet.Navigator.GotoPage(new AtlasLibraryFolderPage(pageSet, 0, button.LanguageModel), false);
		}
		#endregion
	}
}
