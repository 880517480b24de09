/*
 * Access-method settings editor for the selected buttons, centred on eye gaze dwell time. A static
 * one-way binding copies the selections' EyeGazeDwellTime into this view model, and a null value
 * shows the user's gaze dwell setting instead. The constructor registers the base model updater
 * and conflict resolver with the selections, and Dispose unregisters them. ShowSubEditor swaps in
 * a child view model that edits the dwell time, and changing Editor passes the new editor down to
 * it.
 */
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;

namespace Snap.Core.ViewModels.Editor.Button
{
	public sealed class ButtonEditorAccessSettingsViewModel : BaseButtonEditorViewModel, IParentEditorViewModel
	{
		/// <summary>
		/// Shared by all instances; it maps the selections' EyeGazeDwellTime onto this view model's
		/// property.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<ButtonEditorAccessSettingsViewModel, ButtonSelections>
			BindingDescription;

		private SimpleOneWayBindingContext<ButtonEditorAccessSettingsViewModel, ButtonSelections> _bindingContext;

		static ButtonEditorAccessSettingsViewModel()
		{
			BindingDescription =
				new SimpleOneWayBindingDescription<ButtonEditorAccessSettingsViewModel, ButtonSelections>();
			BindingDescription.Add(vm => vm.EyeGazeDwellTime, m => m.EyeGazeDwellTime);
		}

		private int? _eyeGazeDwellTime;

		public ButtonEditorAccessSettingsViewModel(IPageSetEditor editor, ButtonSelections buttonSelections) : base(editor, buttonSelections)
		{
			// The selections receive the base OnModelUpdate and OnPropertyConflictResolution; both
			// calls are skipped when buttonSelections is null.
			buttonSelections?.RegisterModelUpdater(OnModelUpdate);
			buttonSelections?.RegisterConflictResolver(OnPropertyConflictResolution);

			_bindingContext = new SimpleOneWayBindingContext<ButtonEditorAccessSettingsViewModel, ButtonSelections>(this,
				buttonSelections, BindingDescription);

			// Fills the label properties at construction; Localize can be called again to refresh
			// them.
			Localize();
		}

		/// <summary>
		/// Reads through Editor.PageSet.User.Settings, so it needs a non-null editor with a page
		/// set.
		/// </summary>
		public int DefaultEyeGazeDwellTime => Editor.PageSet.User.Settings.GazeSelectionDwellTime;

		public int? EyeGazeDwellTime
		{
			// coalesce nulls to the default value for the editor control
			get => _eyeGazeDwellTime ?? DefaultEyeGazeDwellTime;
			set
			{
				// Compares against the stored field, not the coalesced getter, so null and the
				// default value count as different.
				if (Equals(_eyeGazeDwellTime, value))
				{
					return;
				}

				_eyeGazeDwellTime = value;
				// The value label is derived from EyeGazeDwellTime, so it is refreshed together
				// with it.
				RaisePropertyChanged(() => EyeGazeDwellTimeValueLabel);
				RaisePropertyChanged(() => EyeGazeDwellTime);
			}
		}

		/// <summary>
		/// Milliseconds shown as seconds with one decimal, e.g. 1500 gives "1.5s"; a null stored
		/// value shows the default.
		/// </summary>
		public string EyeGazeDwellTimeValueLabel => $"{(EyeGazeDwellTime / 1000f):F1}s";

		private string _titleLabel;

		public string TitleLabel
		{
			get => _titleLabel;
			private set
			{
				if (string.Equals(_titleLabel, value, StringComparison.Ordinal)) return;
				_titleLabel = value;
				RaisePropertyChanged(() => TitleLabel);
			}
		}

		private string _eyeGazeOptionsTitle;

		public string EyeGazeOptionsTitle
		{
			get => _eyeGazeOptionsTitle;
			private set
			{
				if (string.Equals(_eyeGazeOptionsTitle, value, StringComparison.Ordinal)) return;
				_eyeGazeOptionsTitle = value;
				RaisePropertyChanged(() => EyeGazeOptionsTitle);
			}
		}

		private string _eyeGazeDwellTimeLabel;

		public string EyeGazeDwellTimeLabel
		{
			get => _eyeGazeDwellTimeLabel;
			private set
			{
				if (string.Equals(_eyeGazeDwellTimeLabel, value, StringComparison.Ordinal)) return;
				_eyeGazeDwellTimeLabel = value;
				RaisePropertyChanged(() => EyeGazeDwellTimeLabel);
			}
		}

		private IMvxViewModel _subEditorViewModel;

		public IMvxViewModel SubEditorViewModel
		{
			get => _subEditorViewModel;
			set
			{
				if (Equals(_subEditorViewModel, value)) return;
				_subEditorViewModel = value;
				RaisePropertyChanged(() => SubEditorViewModel);
			}
		}

		public override IPageSetEditor Editor
		{
			get => base.Editor;
			set
			{
				// Returns early so an unchanged editor is not pushed to the sub-editor again.
				if (Equals(Editor, value)) return;

				// The sub-editor receives the new editor before the base setter rewires
				// subscriptions.
				SubEditorViewModel?.TrySetPageSetEditor(value);
				base.Editor = value;

				// The default dwell time comes from the editor's user settings, so every value
				// depending on it is refreshed.
				RaisePropertyChanged(() => DefaultEyeGazeDwellTime);
				RaisePropertyChanged(() => EyeGazeDwellTime);
				RaisePropertyChanged(() => EyeGazeDwellTimeValueLabel);
			}
		}

		public void ShowSubEditor(ButtonEditorAccessSettingsSubEditorType subEditor)
		{
			// Only the EyeGazeDwellTime type opens a sub-editor; any other value leaves
			// SubEditorViewModel unchanged.
			if (subEditor == ButtonEditorAccessSettingsSubEditorType.EyeGazeDwellTime)
			{
				SubEditorViewModel =
					new ButtonEditorEyeGazeDwellTimeViewModel(Editor, ButtonSelections, nameof(Strings.AccessMethod));
			}
		}

		protected override void OnLocalize()
		{
			TitleLabel = Strings.AccessMethod;
			EyeGazeOptionsTitle = Strings.EyeGazeOptionsTitle;
			EyeGazeDwellTimeLabel = Strings.DwellTimeTitle;
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			// Unregisters from the selections and drops the binding before the base class releases
			// the editor hooks.
			if (disposing)
			{
				ButtonSelections?.UnRegisterModelUpdater(OnModelUpdate);
				ButtonSelections?.UnRegisterConflictResolver();

				_bindingContext?.Dispose();
				_bindingContext = null;
			}

			base.Dispose(disposing);
		}
	}
}
