/*
 * Edits a button's border thickness. A one-way binding pushes the view model's BorderThickness
 * into Value, and the Value setter shows the right adornment only on the preset item (None, Thin,
 * Medium or Heavy) whose value matches. Picking a list item runs the ICommand stored in its Tag,
 * then deselects it. Text typed into the value box is blocked before it changes whenever the view
 * model rejects it. InitializeBindings needs DataContext to already hold the view model, and
 * Dispose detaches both handlers and the binding.
 */
using System.Linq;
using System.Windows.Input;

using MvvmCross.Commands;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button;

public sealed partial class ButtonEditorBorderThicknessView : EditorPage
{
    /// <summary>
    /// Maps the view model's BorderThickness onto this view's Value; data flows only from view
    /// model to view.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ButtonEditorBorderThicknessView, ButtonEditorBorderThicknessViewModel> BindingDescription =
        new()
        {
            {
                v => v.Value,
                vm => vm.BorderThickness
            }
        };

    /// <summary>
    /// Rebuilt on every InitializeBindings call and released in Dispose.
    /// </summary>
    private SimpleOneWayBindingContext<ButtonEditorBorderThicknessView, ButtonEditorBorderThicknessViewModel> _bindingContext;

    private float _value;

    public ButtonEditorBorderThicknessView()
    {
        InitializeComponent();

        ListView.SelectionChanged += ListViewSelectionChanged;
        ValueTextBox.BeforeTextChanging += ValueTextBoxBeforeTextChanging;
    }

    /// <summary>
    /// Throws if DataContext holds another type, and yields null if DataContext is null.
    /// </summary>
    public ButtonEditorBorderThicknessViewModel ViewModel => (ButtonEditorBorderThicknessViewModel) DataContext;

    public float Value
    {
        get => _value;
        set
        {
            _value = value;

            // Exact float comparison. For example, a value of 1.5 that equals no preset falls
            // through to the last branch, which hides every adornment.
            if (_value == ViewModel.NonePreset)
            {
                NoneItem.RightAdornmentVisibility = Visibility.Visible;
                ThinItem.RightAdornmentVisibility = Visibility.Collapsed;
                MediumItem.RightAdornmentVisibility = Visibility.Collapsed;
                HeavyItem.RightAdornmentVisibility = Visibility.Collapsed;
            }
            else if (_value == ViewModel.ThinPreset)
            {
                NoneItem.RightAdornmentVisibility = Visibility.Collapsed;
                ThinItem.RightAdornmentVisibility = Visibility.Visible;
                MediumItem.RightAdornmentVisibility = Visibility.Collapsed;
                HeavyItem.RightAdornmentVisibility = Visibility.Collapsed;
            }
            else if (_value == ViewModel.MediumPreset)
            {
                NoneItem.RightAdornmentVisibility = Visibility.Collapsed;
                ThinItem.RightAdornmentVisibility = Visibility.Collapsed;
                MediumItem.RightAdornmentVisibility = Visibility.Visible;
                HeavyItem.RightAdornmentVisibility = Visibility.Collapsed;
            }
            else if (_value == ViewModel.HeavyPreset)
            {
                NoneItem.RightAdornmentVisibility = Visibility.Collapsed;
                ThinItem.RightAdornmentVisibility = Visibility.Collapsed;
                MediumItem.RightAdornmentVisibility = Visibility.Collapsed;
                HeavyItem.RightAdornmentVisibility = Visibility.Visible;
            }
            else
            {
                NoneItem.RightAdornmentVisibility = Visibility.Collapsed;
                ThinItem.RightAdornmentVisibility = Visibility.Collapsed;
                MediumItem.RightAdornmentVisibility = Visibility.Collapsed;
                HeavyItem.RightAdornmentVisibility = Visibility.Collapsed;
            }
        }
    }

    protected override void InitializeBindings()
    {
        // Disposes the previous context before replacing it, so a second call does not leave the
        // earlier context alive beside the new one.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new(
                this,
                ViewModel,
                BindingDescription,
                true);
    }

    protected override void Dispose(bool disposing)
    {
        // Handlers and the binding context are released only on an explicit dispose.
        if (disposing)
        {
            ListView.SelectionChanged -= ListViewSelectionChanged;
            ValueTextBox.BeforeTextChanging -= ValueTextBoxBeforeTextChanging;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Skips events that add nothing, such as the deselection caused below, and skips items
        // without a Tag.
        if (e.AddedItems?.FirstOrDefault() is not ListViewItem selectedItem || selectedItem.Tag == null)
        {
            return;
        }

        (selectedItem.Tag as ICommand)?.Execute(null);
        // Clears the selection so that picking the same item again raises SelectionChanged again.
        selectedItem.IsSelected = false;
    }

    void ValueTextBoxBeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs args)
    {
        // A null ViewModel makes this null rather than false, so the text is allowed; only an
        // explicit false cancels the change.
        if (ViewModel?.AllowValueInput(args.NewText) is false)
        {
            args.Cancel = true;
        }
    }
}
