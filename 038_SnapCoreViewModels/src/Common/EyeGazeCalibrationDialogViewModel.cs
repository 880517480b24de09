/*
 * Hosts an EyeGazeCalibrationViewModel for a page set inside an accessible dialog. It creates the
 * child in the constructor and forwards localization and accessibility model building to it.
 * Dispose disposes the child and clears the property, after which both forwarded calls do nothing
 * because of their null checks.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Briteza.Access;

namespace Snap.Core.ViewModels.Common
{
	public class EyeGazeCalibrationDialogViewModel : AccessibleDialogViewModelBase, ILocalizable, IDisposable
	{
		public EyeGazeCalibrationViewModel CalibrationViewModel
		{
			get => _calibrationViewModel;
			private set
			{
				if (Equals(_calibrationViewModel, value))
					return;
				_calibrationViewModel = value;
				RaisePropertyChanged(() => CalibrationViewModel);
			}
		}

		EyeGazeCalibrationViewModel _calibrationViewModel;

		#region Construction

		/// <summary>
		/// Creates the dialog with a calibration view for the given page set.
		/// </summary>
		public EyeGazeCalibrationDialogViewModel(PageSet pageSet, CalibrationInfo calibrationInfo, Action<ModalResult> resultAction)
			: base(pageSet, resultAction, null)
		{
			// Created before Localize runs, so the first localization reaches the child.
			CalibrationViewModel = new EyeGazeCalibrationViewModel(pageSet, calibrationInfo);
			Localize();
		}

		#endregion Construction

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable

		#region ILocalizable

		public virtual void Localize()
		{
			CalibrationViewModel?.Localize();
		}

		#endregion ILocalizable

		#region IAccessible

		public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
		{
			CalibrationViewModel?.BuildAccessibilityModel(model, grouped);
		}

		#endregion IAccessible

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				CalibrationViewModel?.Dispose();
				CalibrationViewModel = null;
			}
		}
	}
}
