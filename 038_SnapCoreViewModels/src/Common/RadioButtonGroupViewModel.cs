/*
 * Shows an enum property of the owner object as a radio button group by reusing
 * EnumPickerViewModel. It passes null for the two arguments after the property name and false for
 * the last one, and hands on the optional override list and value converter. On top of that it
 * holds three colours for the view to bind: the dot background, the selected button and the item
 * text. Each colour is set by a setter that raises a change notification only when the new value
 * is not equal to the old one.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Converters;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Common;

public class RadioButtonGroupViewModel : EnumPickerViewModel
{
    public RadioButtonGroupViewModel(object ownerInstance, string enumProperty,
        IEnumerable<Enum> overrideEnum = null, IMvxValueConverter valueConverter = null) : base(ownerInstance,
        enumProperty, null, null, overrideEnum, valueConverter, false)
    {
        // The defaults are a white dot background with black for the selected button and the item
        // text; callers can assign other colours after construction.
        DotBackgroundColor = BritezaColors.White;
        SelectedButtonColor = BritezaColors.Black;
        ItemTextColor = BritezaColors.Black;
    }

    private BritezaColor _dotBackgroundColor;

    public BritezaColor DotBackgroundColor
    {
        get => _dotBackgroundColor;
        set
        {
            // Equals(object, object) uses BritezaColor's own equality; assigning an equal colour
            // raises no notification.
            if (Equals(_dotBackgroundColor, value))
            {
                return;
            }
            _dotBackgroundColor = value;
            RaisePropertyChanged(nameof(DotBackgroundColor));
        }
    }

    private BritezaColor _selectedButtonColor;

    public BritezaColor SelectedButtonColor
    {
        get => _selectedButtonColor;
        set
        {
            // Same rule as DotBackgroundColor: assigning an equal colour is ignored and raises no
            // notification.
            if (Equals(_selectedButtonColor, value))
            {
                return;
            }
            _selectedButtonColor = value;
            RaisePropertyChanged(nameof(SelectedButtonColor));
        }
    }

    private BritezaColor _itemTextColor;

    public BritezaColor ItemTextColor
    {
        get => _itemTextColor;
        set
        {
            if (Equals(_itemTextColor, value))
            {
                return;
            }
            _itemTextColor = value;
            RaisePropertyChanged(nameof(ItemTextColor));
        }
    }
}
