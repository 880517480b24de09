/*
 * Drives one eye gaze calibration run. When the view appears, it resolves the calibration service
 * and builds a CalibrationRunner from Ops and the chosen eye, then either raises DoStartAnimation
 * or records a failure. The view then calls StartAnimationCompleted to start the runner and
 * HandleStepEvent to advance it. Meanwhile, the point callbacks the runner sends to this instance
 * are forwarded to Delegate. When the run finishes or cannot be prepared, HandleResult stores the
 * outcome, sets the status text and raises DoEndAnimation. The view answers with
 * EndAnimationCompleted, which passes the runner and a success flag to the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Ioc;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common
{
	public class EyeGazeCalibratePointsViewModel : SnapViewModelBase, ICalibrationRunnerDelegate, ILocalizable, IDisposable
	{
		#region Member Variables

		private readonly Action<CalibrationRunner, bool> _calibrationComplete;
		private readonly EnabledEye _enabledEye;
		private CalibrationRunner _calibrationRunner;
		/// <summary>
		/// Item1 is success and Item2 is whether a failed run should revert the profile; it stays
		/// null until HandleResult runs, so EndAnimationCompleted does nothing before then.
		/// </summary>
		private Tuple<bool, bool> _result;

		#endregion Member Variables

		public EyeGazeCalibratePointsViewModel(EnabledEye enabledEye, Action<CalibrationRunner, bool> calibrationComplete)
		{ 
			_enabledEye = enabledEye;
			_calibrationComplete = calibrationComplete;
		}

		public EventHandler DoEndAnimation;
		public EventHandler DoStartAnimation;

		public IEnumerable<CalibrationRunOp> Ops
		{
			get { return _ops; }
			set
			{
				if (Equals(_ops, value)) return;
				_ops = value;
				RaisePropertyChanged(() => Ops);
			}
		}

		IEnumerable<CalibrationRunOp> _ops;

		/// <summary>
		/// Receives the point callbacks the runner sends here; while it is null, the Task-returning
		/// callbacks yield false and the others do nothing.
		/// </summary>
		public ICalibrationRunnerDelegate Delegate
		{
			get { return _delegate; }
			set
			{
				if (Equals(_delegate, value)) return;
				_delegate = value;
				RaisePropertyChanged(() => Delegate);
			}
		}

		ICalibrationRunnerDelegate _delegate;

		public string StatusText
		{
			get { return _statusText; }
			private set
			{
				if (string.Equals(_statusText, value)) return;
				_statusText = value;
				RaisePropertyChanged(() => StatusText);
			}
		}

		string _statusText;

		#region ICalibrationRunnerDelegate

		public void CreatePoint(CalibrationRunner calibrationRunner, Guid pointId, EyeGaze2dPoint position)
		{
			Delegate?.CreatePoint(calibrationRunner, pointId, position);
		}

		public void RemovePoint(CalibrationRunner calibrationRunner, Guid pointId)
		{
			Delegate?.RemovePoint(calibrationRunner, pointId);
		}

		public Task<bool> MovePoint(CalibrationRunner calibrationRunner, Guid pointId, EyeGaze2dPoint toPosition)
		{
			// Falls back to a completed false task when no Delegate is set, so the runner always
			// gets a task to await.
			return Delegate?.MovePoint(calibrationRunner, pointId, toPosition) ?? Task.FromResult(false);
		}

		public void FocusPoint(CalibrationRunner calibrationRunner, Guid pointId)
		{
			Delegate?.FocusPoint(calibrationRunner, pointId);
		}

		public void UnfocusPoint(CalibrationRunner calibrationRunner, Guid pointId)
		{
			Delegate?.UnfocusPoint(calibrationRunner, pointId);
		}

		public Task<bool> ActivatePoint(CalibrationRunner calibrationRunner, Guid pointId)
		{
			return Delegate?.ActivatePoint(calibrationRunner, pointId) ?? Task.FromResult(false);
		}

		public void Computing(CalibrationRunner calibrationRunner, bool computing)
		{
			Delegate?.Computing(calibrationRunner, computing);
		}

		public bool CalibrationFinished(CalibrationRunner calibrationRunner, bool success,
			HashSet<CalibrationPointResult> results)
		{
			// A finished run always asks for a revert on failure, unlike a failed preparation; the
			// per-point results set is not used here.
			HandleResult(success, true);
			return false;
		}

		#endregion ICalibrationRunnerDelegate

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
			StatusText = Strings.CalibrationPopDot;
		}

		#endregion ILocalizable

		#region Event Handlers

		/// <summary>
		/// Requires ViewAppeared to have created the runner; otherwise _calibrationRunner is null
		/// here.
		/// </summary>
		public void StartAnimationCompleted()
		{
			_calibrationRunner.Start();
		}

		public async Task EndAnimationCompleted()
		{
			if (_result == null)
				return;

			// Example: a finished run with success false stores (false, true), so the profile is
			// updated with revert true before the callback gets false; a failed preparation stores
			// (false, false) and skips the update.
			if (_result.Item1)
			{
				// Success
				_calibrationComplete?.Invoke(_calibrationRunner, true);
			}
			else if (_result.Item2)
			{
				// Failure, revert
				await _calibrationRunner.UpdateProfile(true);
				
				_calibrationComplete?.Invoke(_calibrationRunner, false);
			}
			else
			{
				_calibrationComplete?.Invoke(_calibrationRunner, false);
			}
		}

		public void HandleStepEvent()
		{
			_calibrationRunner.StepEvent();
		}

		#endregion Event Handlers

		#region ViewModelBase

		public override void ViewAppearing()
		{
			base.ViewAppearing();
			StatusText = Strings.CalibrationPopDot;
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

			// Cleared so an earlier run's outcome cannot be replayed by EndAnimationCompleted.
			_result = null;

			if (CoreIoc.Provider.TryResolve<ICalibrationService>(out var calibrationService) &&
				calibrationService != null)
			{
				// Disposes any runner from an earlier appearance before replacing it.
				_calibrationRunner?.Dispose();
				_calibrationRunner = new CalibrationRunner(calibrationService,
					CoreIoc.Provider.Resolve<IMainThreadDispatcher>(), 
					CoreIoc.Provider.Resolve<INativeAccessController>(),
					Ops, _enabledEye);
				// Set before Prepare and Start so that every runner callback reaches this
				// instance.
				_calibrationRunner.Delegate = this;

				if (!_calibrationRunner.Prepare())
				{
					HandleResult(false, false);
				}
				else
				{
					DoStartAnimation?.Invoke(null, EventArgs.Empty);
				}
			}
			else
			{
				HandleResult(false, false);
			}
		}

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();
			// Cancels an in-progress run when the view leaves; the runner itself is released only
			// in Dispose.
			_calibrationRunner?.Cancel();
		}

		#endregion ViewModelBase

		private void HandleResult(bool success, bool revertForFailure)
		{
			_result = new Tuple<bool, bool>(success, revertForFailure);
			StatusText = success ? Strings.CalibrationSuccess : Strings.CalibrationFailure;
			DoEndAnimation?.Invoke(this, EventArgs.Empty);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				_calibrationRunner?.Dispose();
				_calibrationRunner = null;
			}
		}
	}
}
