/*
 * Offers seven brush thicknesses based on the erase tool's cursor radius and keeps the chosen one
 * in step with the editor. Choosing an index writes the matching thickness to the editor. A
 * thickness set from outside is turned back into an index. A one-way binding pairs the editor's
 * current thickness with this view model.
 */
namespace Snap.Core.ViewModels.SymbolEditor;

using System;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.SymbolEditor;
using Snap.Core.SymbolEditor.Models.Tools;
using Snap.Core.ViewModels.Common;

public class BrushSizeViewModel: SnapViewModelBase
{
    private const int _defaultThicknessIndex = 3;
    private const int _numberOfSteps = 7;
    /// <summary>
    /// Built once by the static constructor, which the runtime runs before any instance constructor
    /// reads it.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<BrushSizeViewModel, Editor> _bindingDescription;
    private readonly SimpleOneWayBindingContext<BrushSizeViewModel, Editor> _bindingContext;
    
    private readonly Editor _editor;
    private readonly float _thicknessIncrement;
    private int _selectedThickness;
    
    public BrushSizeViewModel(Editor editor)
    {
        _editor = editor;
        BrushThicknessValues = new float[_numberOfSteps];
        // Splits the radius into equal steps: with a radius of 14 the increment is 2, giving
        // thicknesses 2, 4, up to 14.
        _thicknessIncrement = _editor.EraseTool.EraserCursorRadius /_numberOfSteps;
        for (var i = 0; i < _numberOfSteps; ++i)
            BrushThicknessValues[i] = (i + 1) * _thicknessIncrement;
        // Index 3 starts the brush at four increments, 8 in the example above, and the setter
        // pushes that value to the editor.
        BrushThicknessIndex = _defaultThicknessIndex;
        _bindingContext = new SimpleOneWayBindingContext<BrushSizeViewModel, Editor >(this, _editor, _bindingDescription);
    }
    
    public Single[] BrushThicknessValues
    {
        get;
        private set
        {
            if (Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }

    public float BrushThicknessValue
    {
        get => _editor.CurrentBrushThicknessValue;

        set
        {
            if (BrushThicknessValue == value)
                return;
            // Reverses the index mapping: a value of 6 with an increment of 2 gives index 3 - 1 =
            // 2.
            BrushThicknessIndex = (int)(value / _thicknessIncrement) - 1;
            RaisePropertyChanged();
        }
    }

    public int BrushThicknessIndex
    {
        get => _selectedThickness;

        set
        {
            if (_selectedThickness == value)
                return;

            _selectedThickness = Math.Min(_numberOfSteps, Math.Max(0, value));
            RaisePropertyChanged();
            // Index 2 with an increment of 2 gives the editor (2 + 1) * 2 = 6, the value that maps
            // back to that index.
            _editor.CurrentBrushThicknessValue = (_selectedThickness + 1) * _thicknessIncrement;
        }
    }
    
    static BrushSizeViewModel()
    {
        var bindings = new SimpleOneWayBindingDescription<BrushSizeViewModel, Editor>();
        bindings.Add(v => v.BrushThicknessValue,
            vm => vm.CurrentBrushThicknessValue);
        _bindingDescription = bindings;
    }
}
