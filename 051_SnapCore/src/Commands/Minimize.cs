/*
 * Asks the windowing service, when one is registered, to minimize the window; otherwise it queues
 * a notification saying minimizing is not supported. It has no parameters, so DeepCopyParameters
 * does nothing and any two Minimize handlers are equal. Auto-population gives the localized
 * command name and the page set's image for a fixed symbol id.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
	/// <summary>
	/// Minimize command handler.
	/// </summary>
	[Command("MinimizeCmdNameKey", "MinimizeCmdDescKey", CommandCategoryType.Device, false, CommandScope.System)]
	public class Minimize : CommandHandlerGeneric, IButtonAutoPopulator
	{
		#region Private

		/// <summary>
		/// The logger is passed to FireAndForget along with the minimize task, which Execute does
		/// not await.
		/// </summary>
		readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<Minimize>>();

		static readonly int MinimizeSymbolId = 78386;
		#endregion

		#region Properties

		/// <inheritdoc />
		public override bool ParticipatesInVisitMode => true;

		/// <inheritdoc />
		public override bool ExtendsVisitMode => false;
		#endregion

		#region Automatic button population

		/// <inheritdoc />
		public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
		{
			return Localizer.Instance.Localize(nameof(Strings.MinimizeCmdNameKey), languageModel.CultureInfo);
		}

		/// <inheritdoc />
		public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
		{
			return pageSet.GetImage(0, MinimizeSymbolId);
		}
		#endregion

		#region Command Handler
		/// <inheritdoc />
		public override void Execute()
		{
			// TryResolve returns false instead of throwing when no windowing service is
			// registered, which selects the notification path.
			if (!CoreIoc.Provider.TryResolve(out IWindowingService windowingService))
			{
				var notificationService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
				notificationService.QueueNotification(UINotification.Create(Strings.MinimizeCmdNotSupported));
				return;
			}

			// The task is started and not awaited, so Execute returns before minimizing finishes.
			windowingService.MinimizeAsync().FireAndForget(_logger);
		}

		/// <inheritdoc />
		public override bool Equals(CommandHandler other)
		{
			return other is Minimize;
		}

		/// <inheritdoc />
		public override void DeepCopyParameters(CommandHandler dstCommandHandler)
		{
		}
		#endregion
	}
}
