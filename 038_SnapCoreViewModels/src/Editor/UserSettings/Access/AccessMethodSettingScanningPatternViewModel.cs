/*
 * Backs a settings page for the current user's scanning pattern options. Scan pattern, group scan,
 * scan from last selection, top bar and blank buttons are read straight from the settings of the
 * page set's user, and are saved on each change. Pass count and post-pass action are kept in
 * fields and combined into a display label. Setting Editor rebuilds the binding context, which
 * pairs view-model properties with the user's settings. ShowSubEditor opens a picker for the
 * pattern or a separate passes editor.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using Briteza.Access.BasicAccess;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
	public class AccessMethodSettingScanningPatternViewModel : SnapViewModelBase, IParentEditorViewModel, ILocalizable, IDisposable
	{
		#region Bindings

		/// <summary>
		/// Pairs each view-model property with its UserSettings counterpart. The Editor setter
		/// applies these pairs to the current user's settings when it creates a binding context.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<AccessMethodSettingScanningPatternViewModel, EntityModel.UserSettings> BindingDescription =
			new SimpleOneWayBindingDescription<AccessMethodSettingScanningPatternViewModel, EntityModel.UserSettings>()
				.Add(vm => vm.ScanPattern, m => m.ScanningScanPattern)
				.Add(vm => vm.ScanPasses, m => m.ScanningScanPasses)
				.Add(vm => vm.ScanPostPassAction, m => m.ScanningScanPostPassAction)
				.Add(vm => vm.ScanningGroupScan, m => m.ScanningGroupScan)
				.Add(vm => vm.ScanFromLastSelection, m => m.ScanningScanFromLastSelection)
				.Add(vm => vm.ScanTopBar, m => m.ScanningScanTopBar)
				.Add(vm => vm.ScanBlankButtons, m => m.ScanningScanBlankButtons);

		/// <summary>
		/// Recreated whenever Editor changes and released in Dispose. It is null when there is no
		/// current user.
		/// </summary>
		private SimpleOneWayBindingContext<AccessMethodSettingScanningPatternViewModel, EntityModel.UserSettings> _bindingContext;

		#endregion
		private ScanPasses _scanPasses;
		private ScanPostPassAction _scanPostPassAction;
		private string _title;
		private string _parentTitle;
		private string _patternLabel;
		private IPageSetEditor _editor;
		private string _numberOfPassesLabel;
		private string _groupScanLabel;
		private string _scanFromLastSelectionLabel;
		private string _scanTopBarLabel;
		private string _scanBlankButtonsLabel;

		/// <summary>
		/// Editor is assigned before Localize, so any binding context for the user exists once
		/// construction finishes.
		/// </summary>
		public AccessMethodSettingScanningPatternViewModel(IPageSetEditor editor)
		{
			Editor = editor;
			Localize();
		}

		/// <summary>
		/// Null when the editor, its page set or its user is missing. The setting properties then
		/// fall back to UserSettings defaults.
		/// </summary>
		public IUser CurrentUser => Editor?.PageSet?.User;

		public ScanPattern ScanPattern
		{
			// Falls back to the UserSettings default when there is no user, so the view always
			// shows a value.
			get => CurrentUser?.Settings?.ScanningScanPattern ?? EntityModel.UserSettings.DefaultScanPattern;
			set
			{
				// Compares against the value the getter currently reports, so writing the default
				// with no user does nothing.
				if (ScanPattern == value)
					return;

				if (CurrentUser != null)
				{
					CurrentUser.Settings.ScanningScanPattern = value;
					// Persists immediately, so every change costs one Save call.
					CurrentUser.Settings.Save();
				}

				RaisePropertyChanged(() => ScanPattern);
			}
		}

		/// <summary>
		/// Unlike the other scan options, this is held in a field rather than read from the
		/// settings here. The binding description above pairs it with ScanningScanPasses.
		/// </summary>
		public ScanPasses ScanPasses
		{
			get => _scanPasses;
			set
			{
				if (_scanPasses == value)
					return;

				_scanPasses = value;
				// NumberOfPassesValueLabel is derived from this value, so the view is told to
				// refresh it as well.
				RaisePropertyChanged(() => NumberOfPassesValueLabel);
				RaisePropertyChanged(() => ScanPasses);
			}
		}
		public ScanPostPassAction ScanPostPassAction
		{
			get => _scanPostPassAction;
			set
			{
				if (_scanPostPassAction == value)
					return;

				_scanPostPassAction = value;
				// Also refreshes NumberOfPassesValueLabel, because the post-pass action text is
				// part of that label.
				RaisePropertyChanged(() => NumberOfPassesValueLabel);
				RaisePropertyChanged(() => ScanPostPassAction);
			}
		}

		public bool ScanningGroupScan
		{
			get => CurrentUser?.Settings?.ScanningGroupScan ?? EntityModel.UserSettings.DefaultGroupScan;
			set
			{
				if (ScanningGroupScan == value)
					return;

				if (CurrentUser?.Settings != null)
				{
					CurrentUser.Settings.ScanningGroupScan = value;
					CurrentUser.Settings.Save();
				}

				RaisePropertyChanged(() => ScanningGroupScan);
			}
		}
		public bool ScanFromLastSelection
		{
			get => CurrentUser?.Settings?.ScanningScanFromLastSelection ?? EntityModel.UserSettings.DefaultScanFromLast;
			set
			{
				if (ScanFromLastSelection == value)
					return;

				if (CurrentUser != null)
				{
					CurrentUser.Settings.ScanningScanFromLastSelection = value;
					CurrentUser.Settings.Save();
				}

				RaisePropertyChanged(() => ScanFromLastSelection);
			}
		}
		public bool ScanTopBar
		{
			get => CurrentUser?.Settings?.ScanningScanTopBar ?? EntityModel.UserSettings.DefaultScanTopBar;
			set
			{
				if (ScanTopBar == value)
					return;

				if (CurrentUser != null)
				{
					CurrentUser.Settings.ScanningScanTopBar = value;
					CurrentUser.Settings.Save();
				}

				RaisePropertyChanged(() => ScanTopBar);
			}
		}
		public bool ScanBlankButtons
		{
			get => CurrentUser?.Settings?.ScanningScanBlankButtons ?? EntityModel.UserSettings.DefaultScanBlankBtns;
			set
			{
				if (ScanBlankButtons == value)
					return;

				if (CurrentUser != null)
				{
					CurrentUser.Settings.ScanningScanBlankButtons = value;
					CurrentUser.Settings.Save();
				}

				RaisePropertyChanged(() => ScanBlankButtons);
			}
		}


		public string Title
		{
			get => _title;
			private set
			{
				// The ordinal comparison means re-localizing raises a change only for strings that
				// actually differ. The other label setters work the same way.
				if (string.Equals(_title, value, StringComparison.Ordinal))
					return;

				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}
		public string ParentTitle
		{
			get => _parentTitle;
			private set
			{
				if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
					return;

				_parentTitle = value;
				RaisePropertyChanged(() => ParentTitle);
			}
		}
		public string PatternLabel
		{
			get => _patternLabel;
			private set
			{
				if (string.Equals(_patternLabel, value, StringComparison.Ordinal))
					return;

				_patternLabel = value;
				RaisePropertyChanged(() => PatternLabel);
			}
		}
		public string NumberOfPassesLabel
		{
			get => _numberOfPassesLabel;
			private set
			{
				if (string.Equals(_numberOfPassesLabel, value, StringComparison.Ordinal))
					return;

				_numberOfPassesLabel = value;
				RaisePropertyChanged(() => NumberOfPassesLabel);
			}
		}
		public string GroupScanLabel
		{
			get => _groupScanLabel;
			private set
			{
				if (string.Equals(_groupScanLabel, value, StringComparison.Ordinal))
					return;

				_groupScanLabel = value;
				RaisePropertyChanged(() => GroupScanLabel);
			}
		}
		public string ScanFromLastSelectionLabel
		{
			get => _scanFromLastSelectionLabel;
			private set
			{
				if (string.Equals(_scanFromLastSelectionLabel, value, StringComparison.Ordinal))
					return;

				_scanFromLastSelectionLabel = value;
				RaisePropertyChanged(() => ScanFromLastSelectionLabel);
			}
		}
		public string ScanTopBarLabel
		{
			get => _scanTopBarLabel;
			private set
			{
				if (string.Equals(_scanTopBarLabel, value, StringComparison.Ordinal))
					return;

				_scanTopBarLabel = value;
				RaisePropertyChanged(() => ScanTopBarLabel);
			}
		}
		public string ScanBlankButtonsLabel
		{
			get => _scanBlankButtonsLabel;
			private set
			{
				if (string.Equals(_scanBlankButtonsLabel, value, StringComparison.Ordinal))
					return;

				_scanBlankButtonsLabel = value;
				RaisePropertyChanged(() => ScanBlankButtonsLabel);
			}
		}

		/// <summary>
		/// Builds text in the form "&lt;passes label&gt;, &lt;lowercased Then&gt; &lt;action&gt;".
		/// Infinite passes return only the infinite text, and the action is left out.
		/// </summary>
		public string NumberOfPassesValueLabel
		{
			get
			{
				if (ScanPasses == ScanPasses.Infinite)
					return Strings.ScanPasses_Infinite;

				var resolver = CoreIoc.Provider.Resolve<IValueConverterLookup>();

				// Uses the converter registered as "ScanPasses" to get the display name. If no
				// such converter is found, the label is null and the result begins with ", ".
				var scanPassesLabel = resolver.Find("ScanPasses") is IMvxValueConverter converter
					? converter.Convert(ScanPasses, typeof(string), ValueConverterOption.Name, Strings.Culture) as string
					: null;

				string action;
				switch (ScanPostPassAction)
				{
					case ScanPostPassAction.Reset:
						action = Strings.ScanPostPassAction_Reset;
						break;
					case ScanPostPassAction.Stop:
						action = Strings.ScanPostPassAction_Stop;
						break;
					// Any action other than Stop is shown as Reset.
					default:
						action = Strings.ScanPostPassAction_Reset;
						break;
				}

				// ToLower uses the current culture, not Strings.Culture.
				var then = Strings.Then.ToLower();

				return $"{scanPassesLabel}, {then} {action}";
			}
		}

		#region IDisposable

		public void Dispose()
		{
			// Releases the settings binding. Disposing again is harmless because the field is
			// nulled.
			_bindingContext?.Dispose();
			_bindingContext = null;
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IParentEditorViewModel

		private IMvxViewModel _subEditorViewModel;
		public IMvxViewModel SubEditorViewModel
		{
			get => _subEditorViewModel;
			set
			{
				// Assigning the same instance does not raise a notification.
				if (Equals(_subEditorViewModel, value))
					return;

				_subEditorViewModel = value;
				RaisePropertyChanged(() => SubEditorViewModel);
			}
		}

		public IPageSetEditor Editor
		{
			get => _editor;
			set
			{
				if (Equals(_editor, value))
					return;

				_editor = value;

				// Each of these getters reads through Editor, so the view must re-query them after
				// the user may have changed.
				RaisePropertyChanged(() => CurrentUser);
				RaisePropertyChanged(() => ScanPattern);
				RaisePropertyChanged(() => ScanningGroupScan);
				RaisePropertyChanged(() => ScanFromLastSelection);
				RaisePropertyChanged(() => ScanTopBar);
				RaisePropertyChanged(() => ScanBlankButtons);

				RaisePropertyChanged(() => Editor);
				// Passes the new editor to an open sub-editor so that it follows the same user.
				SubEditorViewModel?.TrySetPageSetEditor(value);

				// The old context is disposed before a new one is made, so the previous user's
				// settings are no longer bound to this view model.
				_bindingContext?.Dispose();
				_bindingContext = null;

				if (CurrentUser != null)
					_bindingContext = new SimpleOneWayBindingContext<AccessMethodSettingScanningPatternViewModel, EntityModel.UserSettings>(this, CurrentUser.Settings, BindingDescription);
			}
		}
		#endregion

		#region ILocalizable

		/// <summary>
		/// Fills every label and title from the current Strings resources. It can be called again
		/// after a language change.
		/// </summary>
		public void Localize()
		{
			PatternLabel = Strings.Pattern;
			NumberOfPassesLabel = Strings.NumberOfPasses;
			GroupScanLabel = Strings.GroupScan;
			ScanFromLastSelectionLabel = Strings.ScanFromLastSelection;
			ScanTopBarLabel = Strings.ScanTopBar;
			ScanBlankButtonsLabel = Strings.ScanBlankButtons;

			Title = Strings.ScanPatternTitle2;
			ParentTitle = Strings.AccessMethod;
		}
		#endregion

		/// <summary>
		/// Replaces any open sub-editor. Values other than Pattern and Passes leave the current one
		/// in place.
		/// </summary>
		public void ShowSubEditor(AmsScanPatternSubEditorType subEditor)
		{
			switch (subEditor)
			{
				case AmsScanPatternSubEditorType.Pattern:
					// The picker receives this view model and the ScanPattern property name, plus
					// resource names for its label and title, and edits the property through them.
					SubEditorViewModel = new EnumPickerViewModel(this, nameof(AccessMethodSettingScanningPatternViewModel.ScanPattern), nameof(Strings.Pattern), nameof(Strings.ScanPatternTitle2));
					break;
				case AmsScanPatternSubEditorType.Passes:
					// The passes editor receives the editor rather than this view model.
					SubEditorViewModel = new AccessMethodSettingScanningPassesViewModel(Editor);
					break;
			}
		}
	}
}
