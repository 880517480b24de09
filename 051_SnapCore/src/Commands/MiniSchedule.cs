/*
 * Holds a title, four ordered button-data slots (first, next, then, last) and a speak-headers
 * flag. On execution it makes itself the page set's active behavior support instead of navigating.
 * The constructor creates each slot with this handler as its owner, and the copy, save, delete,
 * validity and equality methods visit the four slots in that same order. Auto-population takes the
 * title or the first non-empty slot label, and the first slot that has an image. Execute stores
 * the language model it receives before activating, so the model is available through
 * LanguageModel.
 */
using System;
using Newtonsoft.Json;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.BehaviorSupports;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Common;
using System.Diagnostics.CodeAnalysis;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
	/// <summary>
	/// MiniSchedule button behavior.
	/// </summary>
	[Command( "MiniScheduleCmdNameKey", "MiniScheduleCmdDescKey", CommandCategoryType.BehaviorSupports, false, CommandScope.PageSet )]
	public class MiniSchedule : CommandHandler<ILanguageModel>, IButtonAutoPopulator, IBehaviorSupport
	{
		#region Fields

		private string _title;

		private BehaviorSupportButtonData _firstButtonData;
		private BehaviorSupportButtonData _nextButtonData;
		private BehaviorSupportButtonData _thenButtonData;
		private BehaviorSupportButtonData _lastButtonData;
		private bool _speakHeaders;

		private ILanguageModel _languageModel;

		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Snap.Core.Commands.MiniSchedule"/> class.
		/// </summary>
		public MiniSchedule()
		{
			// Every slot starts non-null, and the auto-populate, IsValid and DeepCopyParameters
			// methods rely on that by reading slot members without null checks. Each assignment
			// goes through the setter, so a FirstButtonData (and so on) change notification fires
			// during construction.
			FirstButtonData = new BehaviorSupportButtonData( this );
			NextButtonData = new BehaviorSupportButtonData( this );
			ThenButtonData = new BehaviorSupportButtonData( this );
			LastButtonData = new BehaviorSupportButtonData( this );
			// Headers default to spoken. Because _speakHeaders starts false, this setter call
			// differs from the field and raises a SpeakHeaders notification during construction.
			SpeakHeaders = true;
		}
		#endregion
		#region Properties

		/// <inheritdoc />
		public override bool ParticipatesInVisitMode => false;

		/// <inheritdoc />
		public override bool ExtendsVisitMode => false;

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title
		{
			get => _title;
			set
			{
				// The comparison is ordinal, so a title that differs only in case counts as a
				// change and raises Title.
				if( string.Equals( _title, value, StringComparison.Ordinal ) )
				{
					return;
				}

				_title = value;

				OnPropertyChanged( nameof(Title) );
			}
		}

		/// <summary>
		/// Gets or sets the button data for the first behavior support button.
		/// </summary>
		/// <value>The first button data.</value>
		public BehaviorSupportButtonData FirstButtonData
		{
			get => _firstButtonData;
			set
			{
				// The two-argument Equals is the static object.Equals. It is true for the same
				// reference or two nulls and otherwise defers to the slot's own Equals. An equal
				// replacement is ignored and raises no notification.
				if( Equals( _firstButtonData, value ) )
				{
					return;
				}

				_firstButtonData = value;

				OnPropertyChanged( nameof(FirstButtonData) );
			}
		}

		/// <summary>
		/// Gets or sets the button data for the next behavior support button.
		/// </summary>
		/// <value>The next button data.</value>
		public BehaviorSupportButtonData NextButtonData
		{
			get => _nextButtonData;
			set
			{
				if( Equals( _nextButtonData, value ) )
				{
					return;
				}

				_nextButtonData = value;

				OnPropertyChanged( nameof(NextButtonData) );
			}
		}

		/// <summary>
		/// Gets or sets the button data for the then behavior support button.
		/// </summary>
		/// <value>The then button data.</value>
		public BehaviorSupportButtonData ThenButtonData
		{
			get => _thenButtonData;
			set
			{
				if( Equals( _thenButtonData, value ) )
				{
					return;
				}

				_thenButtonData = value;

				OnPropertyChanged( nameof(ThenButtonData) );
			}
		}

		/// <summary>
		/// Gets or sets the button data for the last behavior support button.
		/// </summary>
		/// <value>The last button data.</value>
		public BehaviorSupportButtonData LastButtonData
		{
			get => _lastButtonData;
			set
			{
				if( Equals( _lastButtonData, value ) )
				{
					return;
				}

				_lastButtonData = value;

				OnPropertyChanged( nameof(LastButtonData) );
			}
		}

		/// <summary>
		/// Gets or sets whether the headers (title and per-button text) should be spoken.
		/// </summary>
		/// <value><c>true</c> if the headers should be spoken; otherwise, <c>false</c>.</value>
		public bool SpeakHeaders
		{
			get => _speakHeaders;
			set
			{
				if( _speakHeaders == value )
				{
					return;
				}

				_speakHeaders = value;

				OnPropertyChanged( nameof(SpeakHeaders) );
			}
		}

		/// <inheritdoc />
		[ JsonIgnore ]
		public ILanguageModel LanguageModel
		{
			// Only Execute sets this. It is excluded from JSON, so a deserialized instance has no
			// language model until it is executed.
			get => _languageModel;
			private set
			{
				if( Equals( _languageModel, value ) )
				{
					return;
				}

				_languageModel = value;

				OnPropertyChanged( nameof(LanguageModel) );
			}
		}
		#endregion

		#region BehaviorSupport
		/// <inheritdoc />
		public string GetAutoPopulateLabel( IPageSet pageSet, ILanguageModel languageModel )
		{
			// The title takes priority, then the first non-empty label in slot order. For example,
			// with an empty title, an empty first label and "Snack" as the next label, the result
			// is "Snack". When everything is empty the result is string.Empty, never null.
			string label = string.Empty;
			if (!string.IsNullOrEmpty(Title))
			{
				label = Title;
			}
			else if (!string.IsNullOrEmpty(FirstButtonData.Label))
			{
				label = FirstButtonData.Label;
			}
			else if (!string.IsNullOrEmpty(NextButtonData.Label))
			{
				label = NextButtonData.Label;
			}
			else if (!string.IsNullOrEmpty(ThenButtonData.Label))
			{
				label = ThenButtonData.Label;
			}
			else if (!string.IsNullOrEmpty(LastButtonData.Label))
			{
				label = LastButtonData.Label;
			}
			return label;
		}

		/// <inheritdoc />
		public IBritezaImage GetAutoPopulateImage( IPageSet pageSet, ILanguageModel languageModel )
		{
			// Only slot images are considered, never the title. The first non-null image in slot
			// order is returned as the slot holds it, and null is returned if no slot has one.
			IBritezaImage image = null;
			if (FirstButtonData.Image!=null)
			{
				image = FirstButtonData.Image;
			}
			else if (NextButtonData.Image != null)
			{
				image = NextButtonData.Image;
			}
			else if (ThenButtonData.Image != null)
			{
				image = ThenButtonData.Image;
			}
			else if( LastButtonData.Image != null )
			{
				image = LastButtonData.Image;
			}
			return image;
		}
		#endregion

		#region Public
		/// <inheritdoc />
		public override bool WillChangeScreen(Button button)
		{
			// A screen change is reported for every button, whatever the handler's state.
			return true;
		}

		/// <inheritdoc />
		public override void DeepCopyParameters(CommandHandler dstCommandHandler)
		{
			// Parameters are copied only onto another MiniSchedule; any other handler type is left
			// untouched.
			var otherBehavior = dstCommandHandler as MiniSchedule;
			if (otherBehavior == null)
			{
				return;
			}

			otherBehavior.Title = Title;
			// Each slot is copied through its own DeepCopy with the destination handler passed in,
			// which matches how the constructor ties slots to their owner.
			otherBehavior.FirstButtonData = FirstButtonData.DeepCopy(otherBehavior);
			otherBehavior.NextButtonData = NextButtonData.DeepCopy(otherBehavior);
			otherBehavior.ThenButtonData = ThenButtonData.DeepCopy(otherBehavior);
			otherBehavior.LastButtonData = LastButtonData.DeepCopy(otherBehavior);
			otherBehavior.SpeakHeaders = SpeakHeaders;
		}

		/// <inheritdoc/>
		public override bool IsValid(IPageSet pageSet)
		{
			// The handler is valid when it has any content: a non-empty title or at least one
			// non-empty slot. SpeakHeaders alone never makes it valid.
			return !string.IsNullOrEmpty( Title ) ||
			       !FirstButtonData.IsEmpty() ||
			       !NextButtonData.IsEmpty() ||
			       !ThenButtonData.IsEmpty() ||
			       !LastButtonData.IsEmpty();
		}

		/// <inheritdoc/>
		public override void Execute( ILanguageModel languageModel )
		{
			// The handler's own PageSet is used when set. Otherwise the current user's page set is
			// taken through the user service. A null current user yields null, and a non-null user
			// is cast to IPageSetManagement.
			var pageset = PageSet ?? ((IPageSetManagement)CoreIoc.Provider.Resolve<IUserService>().CurrentUser)?.PageSet;
			// With no page set the command does nothing and LanguageModel keeps its previous
			// value.
			if( pageset == null )
			{
				return;
			}

			// The language model is stored before the handler becomes active, so it is already set
			// when ActiveBehaviorSupport changes.
			LanguageModel = languageModel;
			pageset.ActiveBehaviorSupport = this;
		}
		#endregion
		#region Private
		/// <inheritdoc/>
		public override bool Save()
		{
			// Each non-null slot is saved. The method returns true whatever the slots do, since
			// their results are not read.
			FirstButtonData?.Save();
			NextButtonData?.Save();
			ThenButtonData?.Save();
			LastButtonData?.Save();
			return true;
		}

		/// <inheritdoc/>
		public override void OnAboutToBeDeleted()
		{
			// Each non-null slot is notified in slot order before the handler is deleted.
			FirstButtonData?.OnAboutToBeDeleted();
			NextButtonData?.OnAboutToBeDeleted();
			ThenButtonData?.OnAboutToBeDeleted();
			LastButtonData?.OnAboutToBeDeleted();
		}

		/// <inheritdoc/>
		public override bool Equals( CommandHandler other )
		{
			// The title is compared ordinally, then each slot through object.Equals, then
			// SpeakHeaders, returning false at the first difference. LanguageModel is not
			// compared, so two schedules executed with different models can still be equal.
			var otherMiniScheduleBehavior = other as MiniSchedule;
			if( otherMiniScheduleBehavior == null )
			{
				return false;
			}

			if( !string.Equals( Title, otherMiniScheduleBehavior.Title, StringComparison.Ordinal ) )
			{
				return false;
			}
			if( !Equals( FirstButtonData, otherMiniScheduleBehavior.FirstButtonData ) )
			{
				return false;
			}
			if( !Equals( NextButtonData, otherMiniScheduleBehavior.NextButtonData ) )
			{
				return false;
			}
			if( !Equals( ThenButtonData, otherMiniScheduleBehavior.ThenButtonData ) )
			{
				return false;
			}
			if( !Equals( LastButtonData, otherMiniScheduleBehavior.LastButtonData ) )
			{
				return false;
			}
			if( SpeakHeaders != otherMiniScheduleBehavior.SpeakHeaders )
			{
				return false;
			}

			return true;
		}
		#endregion
	}
}
