/*
 * Builds the scan group editor's top bar in code as a two-column grid, with the group name above
 * the instructions on the left and the Done button on the right. Four view-model values reach the
 * bar one way through the binding description, whose setters write straight into the child
 * controls. The Done command is taken once from the constructor's view model. HandleNewDataContext
 * replaces the binding context, and Dispose releases it, the command and the data context handler.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.ScanGroupEditor;

/// <summary>
/// The scan group editor's top bar: what to do next, the current group's name, and the Done
/// button, on the bar's background colour.
/// </summary>
public sealed class ScanGroupEditorTopBarView : Grid, IDisposable, IDataContextHandlerOwner
{
	private static readonly SimpleOneWayBindingDescription<ScanGroupEditorTopBarView, ScanGroupEditorTopBarViewModel>
		BindingDescription = new()
		{
			{ v => v.BackgroundColor, vm => vm.BackgroundColor },
			{ v => v.InstructionalText, vm => vm.InstructionalText },
			{ v => v.GroupNameText, vm => vm.GroupNameText },
			{ v => v.DoneLabel, vm => vm.DoneLabel },
		};

	private readonly TextBlock _instructionalTextBlock = new() { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
	private readonly TextBlock _groupNameTextBlock = new() { FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
	private readonly Button _doneButton = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8) };

	private SimpleOneWayBindingContext<ScanGroupEditorTopBarView, ScanGroupEditorTopBarViewModel> _bindingContext;
	private BritezaColor _backgroundColor;

	public ScanGroupEditorTopBarView(ScanGroupEditorTopBarViewModel viewModel)
	{
		// The star column takes what the auto column leaves. On a 400-pixel bar, a Done button 80
		// wide plus its two 8-pixel margins takes 96, leaving 304 for the texts.
		ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

		var texts = new StackPanel { Margin = new Thickness(8), VerticalAlignment = VerticalAlignment.Center };
		texts.Children.Add(_groupNameTextBlock);
		texts.Children.Add(_instructionalTextBlock);
		Children.Add(texts);

		SetColumn(_doneButton, 1);
		Children.Add(_doneButton);

		DataContextHandler = new DataContextHandler(this, viewModel);
		// Set directly rather than bound, so the button keeps this constructor argument's command.
		_doneButton.Command = viewModel.DoneCommand;
	}

	public ScanGroupEditorTopBarViewModel ViewModel => (ScanGroupEditorTopBarViewModel)DataContext;

	public DataContextHandler DataContextHandler { get; }

	public BritezaColor BackgroundColor
	{
		get => _backgroundColor;
		set
		{
			// Each set builds a new brush. The getter returns the stored colour, not one read back
			// from the brush.
			_backgroundColor = value;
			Background = new SolidColorBrush(value.ToWColor());
		}
	}

	public string InstructionalText
	{
		get => _instructionalTextBlock.Text;
		set => _instructionalTextBlock.Text = value ?? string.Empty;
	}

	/// <summary>
	/// Hidden while no group is chosen.
	/// </summary>
	public string GroupNameText
	{
		get => _groupNameTextBlock.Text;
		set
		{
			_groupNameTextBlock.Text = value ?? string.Empty;
			// The test uses the incoming value, so null and empty both collapse the name, which is
			// stored as empty.
			_groupNameTextBlock.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
		}
	}

	public string DoneLabel
	{
		// Content set to anything other than a string reads back as null.
		get => _doneButton.Content as string;
		set => _doneButton.Content = value;
	}

	public void HandleNewDataContext()
	{
		_bindingContext?.Dispose();
		_bindingContext = null;
		_bindingContext = new SimpleOneWayBindingContext<ScanGroupEditorTopBarView, ScanGroupEditorTopBarViewModel>(
			this, ViewModel, BindingDescription, true);
	}

	public void Dispose()
	{
		_bindingContext?.Dispose();
		_bindingContext = null;
		_doneButton.Command = null;
		DataContextHandler.Dispose();
	}
}
