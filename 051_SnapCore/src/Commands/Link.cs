using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.IO;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
	/// <summary>
	/// Link command.
	/// When executed, will navigate to the linked page belonging to <see cref="IPageSet"/>, that the button
	/// is a member of.
	/// </summary>
	[Command("LinkCmdNameKey", "LinkCmdDescKey", CommandCategoryType.Navigation, false, CommandScope.PageSet)]
	public class Link : CommandHandler<IPageSet>, ISearchableLinkingCommand, IButtonAutoPopulator, ICommandFlagsProvider
	{
		#region Fields

		private Guid _linkedPageId;
		private bool _isVisit;
		private bool _setDynamicHome;
		#endregion

		#region Properties

		public override bool ParticipatesInVisitMode => true;

		public override bool ExtendsVisitMode => true;

		/// <summary>
		/// LinkedPageId property.
		/// Gets or sets the page that this button links to.
		/// </summary>
		/// <value>The linked page ID.</value>
		[CommandParameter("LinkCmdParamPageIdNameKey", "LinkCmdParamPageIdDescKey", CommandParameterEditorType.PageId)]
		public Guid LinkedPageId
		{
			get => _linkedPageId;
			set
			{
				if (_linkedPageId == value)
				{
					return;
				}

				_linkedPageId = value;

				// CommandFlags is derived from LinkedPageId, so its change is raised as well; a
				// binding to the button icon would otherwise go stale.
				OnPropertyChanged(nameof(CommandFlags));
				OnPropertyChanged(nameof(LinkedPageId));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Link"/> is a visit.
		/// A "Visit" command will take the user to a page, but return to their place on return.
		/// </summary>
		/// <value><c>true</c> if is visit; otherwise, <c>false</c>.</value>
		[CommandParameter("LinkCmdParamIsVisitNameKey", "LinkCmdParamIsVisitDescKey", CommandParameterEditorType.Bool)]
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

				// CommandFlags also depends on IsVisit, choosing between the visit and navigate
				// icons.
				OnPropertyChanged(nameof(CommandFlags));
				OnPropertyChanged(nameof(IsVisit));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a navigation command should set the new page as
		/// the dynamic home page.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
		public bool SetDynamicHome
		{
			get => _setDynamicHome;
			set
			{
				if (_setDynamicHome == value)
				{
					return;
				}

				_setDynamicHome = value;

				// SetDynamicHome plays no part in CommandFlags, so only its own change is raised.
				OnPropertyChanged(nameof(SetDynamicHome));
			}
		}
		#endregion

		#region Public
		/// <inheritdoc />
		public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
		{
			return pageSet.GetPageName(LinkedPageId);
		}

		/// <inheritdoc />
		public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
		{
			return pageSet.GetPageImage(LinkedPageId).DeepCopy<IBritezaImage>();
		}

		/// <inheritdoc />
		[JsonIgnore]
		public ButtonCommandFlags CommandFlags
		{
			get
			{
				// An unset link (Guid.Empty) shows no icon at all, whatever IsVisit says.
				if (LinkedPageId == Guid.Empty)
				{
					return ButtonCommandFlags.None;
				}

				return IsVisit ? ButtonCommandFlags.VisitIcon : ButtonCommandFlags.NavigateIcon;
			}
		}

		public Guid GetLinkedPageUniqueId(IPageSet pageSet)
		{
			return LinkedPageId;
		}

		#endregion
	
		#region Command Handler

		/// <inheritdoc />
		public override bool WillChangeScreen(Button button)
		{
			// False when no page is linked or when the linked page is already the current page.
			return LinkedPageId != Guid.Empty && LinkedPageId != button.Page.PageSet.Navigator.CurrentPage.UniqueId;
		}

		public override void Execute(IPageSet pageSet)
		{
			// Replacing the dynamic home only happens when the user is on the active home page;
			// from anywhere else the link behaves as a plain navigation or visit.
			if( SetDynamicHome && pageSet.Navigator.CurrentPage == pageSet.ActiveHomePage )
			{
				// The page is loaded first so the dynamic home ID is only set to a page that could
				// be loaded.
				var newHomePage = pageSet.LoadPage( LinkedPageId, false );
				if( newHomePage != null )
				{
					pageSet.DynamicHomePageUniqueID = LinkedPageId;
					// GoHome runs after the ID is set, so it lands on the new home page; IsVisit
					// is not used on this path.
					pageSet.Navigator.GoHome();
					return;
				}
			}
			else
			{
				pageSet.Navigator.GotoPageUniqueId(LinkedPageId, IsVisit);
			}
		}

		/// <inheritdoc />
		public override void DeepCopyParameters(CommandHandler dstCommandHandler)
		{
			var dstPageLinkBehaviorHandler = dstCommandHandler as Link;
			if (dstPageLinkBehaviorHandler == null)
			{
				return;
			}

			dstPageLinkBehaviorHandler.LinkedPageId = LinkedPageId;
			dstPageLinkBehaviorHandler.IsVisit = IsVisit;
			dstPageLinkBehaviorHandler.SetDynamicHome = SetDynamicHome;
		}

		/// <inheritdoc/>
		public override bool IsValid(IPageSet pageSet)
		{
			// Valid only once a page has been linked.
			return GetLinkedPageUniqueId(pageSet) != Guid.Empty;
		}

		/// <inheritdoc/>
		public override bool Equals(CommandHandler other)
		{
			var otherLinkButtonBehavior = other as Link;
			if (otherLinkButtonBehavior == null)
			{
				return false;
			}

			// All three parameters take part, so two links to the same page differ if their visit
			// or dynamic-home settings differ.
			return LinkedPageId == otherLinkButtonBehavior.LinkedPageId &&
				   IsVisit == otherLinkButtonBehavior.IsVisit &&
				   SetDynamicHome == otherLinkButtonBehavior.SetDynamicHome;
		}
		#endregion
	}
}
