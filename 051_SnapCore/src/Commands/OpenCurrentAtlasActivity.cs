/*
 * Reopens the activity cached by the user's Atlas library service, if there is one, from the
 * pressed button's page set. WillChangeScreen and Execute both ask the service for the cached
 * activity, so a screen change is reported only when one exists. Without a cached activity,
 * Execute queues a notification instead of navigating. Use mode is forced before the lookup in
 * both cases.
 */
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.Atlas;
using System.Diagnostics.CodeAnalysis;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
	/// <summary>
	/// Opens the user's current and most recent activity.
	/// </summary>
	[Command("OpenCurrentAtlasActivityCmdNameKey", "OpenCurrentAtlasActivityCmdDescKey", CommandCategoryType.BoardmakerActivities, false, CommandScope.System)]
	public class OpenCurrentAtlasActivity : CommandHandler<Button>, ICommandFlagsProvider
	{
		#region Properties

		/// <inheritdoc />
		public override bool ExtendsVisitMode => false;

		/// <inheritdoc />
		public override bool ParticipatesInVisitMode => false;
		#endregion

		#region ICommandFlagsProvider

		/// <inheritdoc />
		public ButtonCommandFlags CommandFlags => ButtonCommandFlags.AtlasIcon;
		#endregion

		#region CommandHandler
		/// <inheritdoc />
		public override bool WillChangeScreen(Button button)
		{
			// The service is queried on every call; the result is not kept, so Execute asks again.
			return button.Page.PageSet.User.AtlasLibraryService.GetCachedPlayerActivity() != null;
		}

		/// <inheritdoc />
		public override bool Equals(CommandHandler other)
		{
			return other is OpenCurrentAtlasActivity;
		}

		/// <inheritdoc />
		public override void DeepCopyParameters(CommandHandler dstCommandHandler)
		{
		}

		/// <inheritdoc />
		public override void Execute(Button button)
		{
			var pageSet = button.Page.PageSet;

			if (pageSet.Mode != PageSetMode.Use)
			{
				pageSet.Mode = PageSetMode.Use;
			}

			var currentActivity = pageSet.User.AtlasLibraryService.GetCachedPlayerActivity();

			if (currentActivity != null)
			{
				// Only the cached activity's Id goes into building the page.
				pageSet.Navigator.GotoPage( AtlasLibraryActivityPage.Factory(pageSet, currentActivity.Id, button.LanguageModel), false);
				return;
			}

			// This is reached only when no cached activity exists.
			var notificationService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
			notificationService.QueueNotification(UINotification.Create(Strings.NoCurrentActivityInProgressTitle));
		}
		#endregion
	}
}
