/*
 * Shows the per-point results of a finished calibration run with Accept, Cancel and Improve
 * buttons, each added as a selectable item in the accessibility model. Accept updates the runner's
 * profile, Cancel updates it with a revert, and both report the update's success through the
 * completion callback. Improve toggles a mode in which result items become selectable and Accept
 * is relabelled. In that mode Accept is enabled only while at least one result is selected, and it
 * hands the runner and selected ids to the improve callback instead. Each mode change is bracketed
 * by start and end notifications to the user's access method, with the end posted to the main
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services.Impl;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Briteza.Access;
using Microsoft.Extensions.Logging;

namespace Snap.Core.ViewModels.Common
{
    public class EyeGazeCalibrationResultsViewModel : SnapViewModelBase, IAccessibilityGroup, ILocalizable, IDisposable
    {
        #region Member Variables

        private readonly Action<bool> _calibrationCompleted;
        private readonly CalibrationRunner _calibrationRunner;
        private readonly Action<CalibrationRunner, Guid[]> _improveCalibration;
		private readonly PageSet _pageSet;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<EyeGazeCalibrationResultsViewModel>>();
        /// <summary>
        /// True while in improve mode; it changes what Accept and Cancel do and is flipped only by
        /// ToggleImproving.
        /// </summary>
        private bool _improving;

        #endregion Member Variables

        #region Properties

        /// <summary>
        /// Holds one selectable item per runner result, keyed by that result; it is empty when the
        /// runner has no results.
        /// </summary>
        public Dictionary<CalibrationPointResult, AccessibilitySelectableViewModel> Results { get; } =
	        new Dictionary<CalibrationPointResult, AccessibilitySelectableViewModel>();

		/// <summary>
		/// Result ids picked in improve mode, in the order they were picked; they are sent as an
		/// array when Accept is used in improve mode.
		/// </summary>
		public List<Guid> SelectedResults { get; } = new List<Guid>();

		public string Title
        {
	        get => _title;
			private set
            {
                if (string.Equals(_title, value))
                    return;
				_title = value;
				RaisePropertyChanged(() => Title);
            }
        }

        string _title;

		public string GreatText
        {
	        get => _greatText;
			private set
            {
                if (string.Equals(_greatText, value))
                    return;
				_greatText = value;
				RaisePropertyChanged(() => GreatText);
            }
        }

        string _greatText;

		public string GoodText
        {
	        get => _goodText;
			private set
            {
                if (string.Equals(_goodText, value))
                    return;
				_goodText = value;
				RaisePropertyChanged(() => GoodText);
            }
        }

        string _goodText;
		
		public string PoorText
        {
	        get => _poorText;
			private set
            {
                if (string.Equals(_poorText, value))
                    return;
				_poorText = value;
				RaisePropertyChanged(() => PoorText);
            }
        }

        string _poorText;

        public AccessibilitySelectableViewModel AcceptButtonData { get; }
        public AccessibilitySelectableViewModel CancelButtonData { get; }
        public AccessibilitySelectableViewModel ImproveButtonData { get; }

        public bool CanSelectResults
        {
	        get => _canSelectResults;
			private set
            {
                if (_canSelectResults == value) return;
                _canSelectResults = value;
				RaisePropertyChanged(() => CanSelectResults);
            }
        }

        bool _canSelectResults;

	    public bool ImproveButtonVisible
	    {
		    get => _improveButtonVisible;
		    private set
		    {
			    if (_improveButtonVisible == value)
				    return;
			    _improveButtonVisible = value;
			    RaisePropertyChanged(() => ImproveButtonVisible);
		    }
	    }

	    bool _improveButtonVisible = true;

	    public bool AcceptButtonEnabled
	    {
		    get => _acceptButtonEnabled;
		    private set
		    {
			    if (_acceptButtonEnabled == value)
				    return;
			    _acceptButtonEnabled = value;
			    RaisePropertyChanged(() => AcceptButtonEnabled);
		    }
	    }

	    /// <summary>
	    /// Accept starts enabled; AcceptButtonOpacity is 1 while it is enabled and 0.5 while it is
	    /// disabled.
	    /// </summary>
	    bool _acceptButtonEnabled = true;

	    public float AcceptButtonOpacity
	    {
		    get => _acceptButtonOpacity;
		    private set
		    {
			    if (_acceptButtonOpacity == value)
				    return;
			    _acceptButtonOpacity = value;
			    RaisePropertyChanged(() => AcceptButtonOpacity);
		    }
	    }

	    float _acceptButtonOpacity = 1f;

		#endregion Properties

        #region Construction

        public EyeGazeCalibrationResultsViewModel(CalibrationRunner calibrationRunner, PageSet pageSet, Action<bool> calibrationCompleted, Action<CalibrationRunner, Guid[]> improveCalibration)
        {
            _calibrationCompleted = calibrationCompleted;
            _improveCalibration = improveCalibration;
            _calibrationRunner = calibrationRunner;
			// Detaches the runner from its previous delegate so point callbacks no longer reach it
			// while results are shown.
			_calibrationRunner.Delegate = null;
            _pageSet = pageSet;

            AcceptButtonData = new AccessibilitySelectableViewModel
            { 
	            PageSet = pageSet, 
	            SingleTappedCommand = new BritezaCommand(OnAccept, () => AcceptButtonEnabled)
            };

            CancelButtonData = new AccessibilitySelectableViewModel
            {
	            PageSet = pageSet, 
	            SingleTappedCommand = new BritezaCommand(OnCancel)
            };

            // The Improve command also checks AcceptButtonEnabled, so it cannot run while Accept
            // is disabled.
            ImproveButtonData = new AccessibilitySelectableViewModel
            {
	            PageSet = pageSet,
	            SingleTappedCommand = new BritezaCommand(OnImprove, () => AcceptButtonEnabled)
            };

            if (_calibrationRunner.Results != null)
            {
	            foreach (var result in _calibrationRunner.Results)
	            {
		            // Each item's command captures its own result id and can run only while
		            // CanSelectResults is true, which is the case only in improve mode.
		            var viewModel = new AccessibilitySelectableViewModel
		            {
			            PageSet = pageSet, SingleTappedCommand = new BritezaCommand(() => OnSelectResult(result.Id), () => CanSelectResults)
		            };
		            Results.Add(result, viewModel);
	            }
            }
            
            Localize();
        }

        #endregion Construction
        
        #region IAccessibilityGroup

        /// <summary>
        /// Never assigned, so it always holds the default value.
        /// </summary>
        public BritezaAccessRect AccessibilityBounds { get; }
        
        public AccessibilityState AccessibilityState => default;
        
        public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
	        // Buttons come first, giving Accept, Cancel and Improve, then the results in
	        // dictionary order.
	        model.Add(AcceptButtonData);
	        model.Add(CancelButtonData);
	        model.Add(ImproveButtonData);

	        foreach (var result in Results)
	        {
		        model.Add(result.Value);
	        }
        }

        public void AccessibilityHighlight(HighlightInfo highlightInfo) { }

        /// <summary>
        /// No cue is played; finished is invoked at once so the caller is not left waiting.
        /// </summary>
        public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
        {
	        finished?.Invoke();
        }

        #endregion IAccessibilityGroup

        #region IDisposable

        public void Dispose()
        {
	        Dispose(true);
	        GC.SuppressFinalize(this);
        }

        #endregion IDisposable

        #region ILocalizable

        public void Localize()
        {
	        Title = Strings.MyCalibrationResults;
	        GreatText = Strings.GreatTitle;
	        GoodText = Strings.GoodTitle;
	        PoorText = Strings.PoorTitle;
	        AcceptButtonData.Label = Strings.Accept;
			CancelButtonData.Label = Strings.GenericCancel;
			ImproveButtonData.Label = Strings.ImproveTitle;
        }

        #endregion ILocalizable

        #region Event Handlers

        private void OnAccept()
        {
	        // In improve mode, Accept hands over the selections and does not complete the
	        // calibration.
	        if (_improving)
	        {
				_improveCalibration?.Invoke(_calibrationRunner, SelectedResults.ToArray());
				return;
			}

	        // Started without awaiting, so the handler returns before the profile update finishes.
	        CompleteCalibration(false).FireAndForget(_logger);
        }

        private void OnCancel()
        {
	        // In improve mode, Cancel returns to the normal results view instead of reverting.
	        if (_improving)
	        {
		        ToggleImproving();
				return;
	        }

	        CompleteCalibration(true).FireAndForget(_logger);
        }

        private void OnImprove()
        {
	        ToggleImproving();
        }

		private void OnSelectResult(Guid resultId)
		{
			_pageSet?.User?.AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ModeChangeStarted, null);
			
			if (SelectedResults.Contains(resultId))
				SelectedResults.Remove(resultId);
			else
				SelectedResults.Add(resultId);

			// Example: selecting one id gives Count 1, enabling Accept at opacity 1.0; deselecting
			// it gives 0, disabling Accept at 0.5.
			AcceptButtonEnabled = SelectedResults.Count > 0;
			AcceptButtonOpacity = AcceptButtonEnabled ? 1.0f : 0.5f;

			// The list instance itself never changes, so the change notification must be raised
			// explicitly.
			RaisePropertyChanged(() => SelectedResults);

			// The end notification is posted to the main thread after the property changes above
			// have been raised.
			Snap.Core.Ioc.CoreIoc.Provider.Resolve<IMainThreadAsyncDispatcher>()
				.ExecuteOnMainThreadAsync(() =>
			{
				_pageSet?.User?.AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ModeChangeEnded, null);
			}).FireAndForget(_logger);
		}

		#endregion Event Handlers

		private void ToggleImproving()
		{
			_pageSet?.User?.AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ModeChangeStarted, null);

			_improving = !_improving;

			// Example: entering improve mode makes results selectable, hides Improve, relabels
			// Accept with the improve title and disables it at 0.5 until a result is picked.
			// Leaving improve mode restores the Accept label and enables it at 1.0;
			// SelectedResults is not cleared.
			CanSelectResults = _improving;
			ImproveButtonVisible = !_improving;
			AcceptButtonData.Label = _improving ? Strings.ImproveTitle : Strings.Accept;
			AcceptButtonEnabled = !_improving;
			AcceptButtonOpacity = AcceptButtonEnabled ? 1.0f : 0.5f;

			Snap.Core.Ioc.CoreIoc.Provider.Resolve<IMainThreadAsyncDispatcher>()
				.ExecuteOnMainThreadAsync(() =>
				{
					_pageSet?.User?.AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ModeChangeEnded, null);
				}).FireAndForget(_logger);
		}

		/// <summary>
		/// Called with revert true from Cancel and false from Accept.
		/// </summary>
		private async Task CompleteCalibration(bool revert)
		{
			// Only for a revert while eye gaze is the active access method: it is switched to Touch
			// during the profile update and set back once the update completes.
			var revertAccessMethod = revert && _pageSet?.User?.AccessMethodType == AccessMethodType.GazeSelection;
			if (revertAccessMethod)
				_pageSet.User.AccessMethodType = AccessMethodType.Touch;
			
			// The success flag returned by the profile update is passed straight to the completion
			// callback.
			var success = await _calibrationRunner.UpdateProfile(revert);
				
			if (revertAccessMethod)
				_pageSet.User.AccessMethodType = AccessMethodType.GazeSelection;
				
			_calibrationCompleted?.Invoke(success);
		}
		
        #region IDisposable Support

        /// <summary>
        /// Releases nothing; the runner passed in is not disposed here.
        /// </summary>
        private void Dispose(bool disposing)
        {
        }

        #endregion IDisposable Support
    }
}
