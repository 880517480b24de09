/*
 * Navigates the page set to its dashboard, either as a visit or as a plain navigation depending on
 * IsVisit, the only stored parameter. The same flag chooses between the visit and navigate icons;
 * unlike Link, the flags are never None. For link searching the command reports the page set's
 * dashboard id rather than a stored page id. Auto-population uses the localized command name and a
 * fixed symbol id.
 */
using System;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
	/// <summary>
	/// OpenDashboard button command.
	/// </summary>
	[Command("OpenDashboardCmdNameKey", "OpenDashboardCmdDescKey", CommandCategoryType.Navigation, false, CommandScope.System)]
	public class OpenDashboard : CommandHandler<IPageSet>, ISearchableLinkingCommand, IButtonAutoPopulator, ICommandFlagsProvider
	{
		#region Private Consts

		private const int DashboardSymbolId = 43605;
		#endregion

		#region Fields
		private bool _isVisit;
		#endregion

		#region Properties

		/// <inheritdoc />
		public override bool ParticipatesInVisitMode => true;

		/// <inheritdoc />
		public override bool ExtendsVisitMode => true;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="OpenDashboard"/> command is a visit.
		/// A "Visit" command will take the user to a page, but return to their place on return.
		/// </summary>
		/// <value><c>true</c> if is visit; otherwise, <c>false</c>.</value>
		[CommandParameter("OpenDashboardCmdParamIsVisitNameKey", "OpenDashboardCmdParamIsVisitDescKey", CommandParameterEditorType.Bool)]
		public bool IsVisit
		{
			get => _isVisit;
			set
			{
				if (_isVisit == value)
				{
					return;
				}

				_isVisit = value;

				// CommandFlags is computed from IsVisit, so it is announced as changed as well.
				OnPropertyChanged(nameof(CommandFlags));
				OnPropertyChanged(nameof(IsVisit));
			}
		}
		#endregion
		#region Public
		/// <inheritdoc />
		public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
		{
			return Localizer.Instance.Localize(nameof(Strings.OpenDashboardCmdNameKey), languageModel.CultureInfo);
		}

		/// <inheritdoc />
		public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
		{
			return pageSet.GetImage(0, DashboardSymbolId);
		}

		/// <inheritdoc />
		[JsonIgnore]
		public ButtonCommandFlags CommandFlags => IsVisit ? ButtonCommandFlags.VisitIcon : ButtonCommandFlags.NavigateIcon;

		public Guid GetLinkedPageUniqueId(IPageSet pageSet)
		{
			// The id is read from the given page set at call time, so the same command resolves to
			// whichever dashboard that page set has.
			return pageSet.DashboardUniqueId;
		}
		#endregion
	
		#region Command Handler
		/// <inheritdoc />
		public override bool WillChangeScreen(Button button)
		{
			// Pressing while already on the dashboard is reported as no screen change.
			return !button.Page.PageSet.Navigator.IsOnDashboard();
		}

		/// <inheritdoc />
		public override void Execute(IPageSet pageSet)
		{
			pageSet.Navigator.OpenDashboard(IsVisit);
		}

		/// <inheritdoc/>
		public override bool Equals(CommandHandler other)
		{
			var otherOpenDashboardBehavior = other as OpenDashboard;
			if (otherOpenDashboardBehavior == null)
			{
				return false;
			}

			// IsVisit is the only state, so it alone decides equality.
			return IsVisit == otherOpenDashboardBehavior.IsVisit;
		}

		/// <inheritdoc />
		public override void DeepCopyParameters(CommandHandler dstCommandHandler)
		{
			var dstOpenDashboardBehavior = dstCommandHandler as OpenDashboard;
			if (dstOpenDashboardBehavior == null)
			{
				return;
			}

			dstOpenDashboardBehavior.IsVisit = IsVisit;
		}
		#endregion
	}
}
