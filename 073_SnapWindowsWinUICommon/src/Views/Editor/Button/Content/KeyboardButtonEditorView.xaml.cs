/*
 * Hosts the editor for a keyboard button, keeping its symbol picker and message child views in
 * step with the view model. A one-way binding, rebuilt by HandleNewDataContext for the current
 * view model, pushes the view model's symbol picker and message view models into setters that swap
 * and dispose the child views in their containers. On load, the key label's inner text box is
 * found and whitespace is stripped from it as the user types. Dispose detaches the event handlers
 * and disposes the binding, the child views and the data context handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button.Content;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button.Content
{
	public sealed partial class KeyboardButtonEditorView : IDisposable, IDataContextHandlerOwner, IFocusHandler
	{
		/// <summary>
		/// Pairs each view property with the view-model property whose value the binding context
		/// writes into it.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<KeyboardButtonEditorView, KeyboardButtonEditorViewModel> ViewModelBindingDescription = new SimpleOneWayBindingDescription<KeyboardButtonEditorView, KeyboardButtonEditorViewModel>
		{
			{ v => v.SymbolPickerViewModel, vm => vm.SymbolPickerViewModel },
			{ v => v.MessageViewModel, vm => vm.MessageViewModel }
		};

		private SnapTextBox _keyTextBox;
		private TextOrSoundView _messageView;
		private SymbolPickerView _symbolPickerView;
		private SimpleOneWayBindingContext<KeyboardButtonEditorView, KeyboardButtonEditorViewModel> _viewModelBinding;

		public KeyboardButtonEditorView(KeyboardButtonEditorViewModel viewModel)
		{
			InitializeComponent();
			
			Loaded += OnLoaded;
			KeyTypeListItem.Tapped += OnKeyTypeItemSelected;
			
			DataContextHandler = new DataContextHandler(this, viewModel);
		}

		public KeyboardButtonEditorViewModel ViewModel => (KeyboardButtonEditorViewModel)DataContext;

		public SymbolPickerViewModel SymbolPickerViewModel
		{
			get => _symbolPickerView?.ViewModel;
			set
			{
				// The previous picker is removed and disposed before a new one is built, so the
				// grid holds at most one picker; a null value just clears it.
				if (_symbolPickerView != null)
				{
					SymbolPickerGridContainer.Children.Remove(_symbolPickerView);
					_symbolPickerView?.Dispose();
					_symbolPickerView = null;
				}

				if (value is not null)
				{
					_symbolPickerView = new SymbolPickerView(value);
					SymbolPickerGridContainer.Children.Add(_symbolPickerView);
					_symbolPickerView.TabIndex = 1002;
				}
			}
		}

		public TextOrSoundViewModel MessageViewModel
		{
			get => _messageView?.ViewModel;
			set
			{
				if (_messageView != null)
				{
					MessageControlContainer.Children.Remove(_messageView);
					// Reads ViewModel, so a data context must still be set when an existing
					// message view is replaced.
					_messageView?.MaybeUnconventionalDispose(ViewModel.UnconventionalDisposing);
					_messageView = null;
				}

				if (value is not null)
				{
					_messageView = new TextOrSoundView(value);
					MessageControlContainer.Children.Add(_messageView);
				}
			}
		}

		public DataContextHandler DataContextHandler { get; }

		public void HandleNewDataContext()
		{
			// The old binding is disposed first so a previous view model stops writing to this
			// view; with no view model the view stays unbound.
			_viewModelBinding?.Dispose();
			_viewModelBinding = null;

			if (ViewModel is null)
			{
				return;
			}

			_viewModelBinding = new SimpleOneWayBindingContext<KeyboardButtonEditorView, KeyboardButtonEditorViewModel>(this, ViewModel, ViewModelBindingDescription, true);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void HandleFocus(FocusState focusState)
		{
			LabelListItem?.SafeFocus(focusState);
		}

		private void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}

			// Unsubscribes the same handlers the constructor and OnLoaded attached.
			Loaded -= OnLoaded;
			KeyTypeListItem.Tapped -= OnKeyTypeItemSelected;

			if (_keyTextBox != null)
			{
				_keyTextBox.TextChanging -= OnKeyTextBoxTextChanging;
			}

			_viewModelBinding?.Dispose();
			_viewModelBinding = null;
			_symbolPickerView?.Dispose();
			_symbolPickerView = null;
			_messageView?.Dispose();
			_messageView = null;
			VisitOptionsView?.Dispose();
			VisitOptionsView = null;
			DataContextHandler?.Dispose();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.OnFocusHandlerLoaded(XamlRoot);
			
			// The text box is looked up only once the view has loaded; if it is not found, typing
			// is left unfiltered.
			_keyTextBox = (SnapTextBox)LabelListItem.FindChild("TextBox");
			if (_keyTextBox != null)
			{
				_keyTextBox.TextChanging += OnKeyTextBoxTextChanging;
			}
		}

		private void OnKeyTypeItemSelected(object sender, TappedRoutedEventArgs e)
		{
			ViewModel.ShowSubEditor(KeyboardButtonEditorSubEditorType.KeyType);
		}

		private static void OnKeyTextBoxTextChanging(TextBox sender, TextBoxTextChangingEventArgs args)
		{
			// For example, "a b\tc" becomes "abc". Setting Text raises TextChanging again, but
			// that pass finds nothing to strip and returns, so it does not loop.
			string newText = Regex.Replace(sender.Text, @"\s+", "");
			if (sender.Text == newText)
			{
				return;
			}

			sender.Text = newText;
			// Puts the caret at the end of the cleaned text.
			sender.Select(sender.Text.Length, 0);
		}
	}
}
