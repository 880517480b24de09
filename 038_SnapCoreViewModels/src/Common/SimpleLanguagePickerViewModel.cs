/*
 * Lets the user pick a language for a string property of an owner object, keeping the list
 * selection and the base Value in step. Item keys are compared with Value after turning '-' into
 * '_', and a chosen key is written back with '_' turned into '-'. The flag
 * _baseValuePropertyWasSetDirectly separates the two directions. While SelectedItem writes Value
 * the flag is false, so OnValueChanged does not look the item up again. Any other change of Value
 * re-resolves the selection. At most one item has IsSelected set, because each selection change
 * clears the previous item first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Common;

public class SimpleLanguagePickerViewModel : LocalizablePropertyViewModel<string>
{
    #region Constructors

    public SimpleLanguagePickerViewModel(object                   ownerInstance,
                                         string                   propertyName,
                                         IEnumerable<LanguageInfo> items,
                                         string                   titleKey,
                                         string                   parentTitleKey,
                                         string                   defaultLanguageKey = null,
                                         Action                   onValueSelected    = null):base(ownerInstance, propertyName, titleKey, parentTitleKey)
    {
        _onValueSelected = onValueSelected;
        
        // Every item starts unselected, in the order given; the match below marks at most one.
        Items = new ObservableCollection<LanguageInfoItem>();

        foreach (var item in items)
        {
            Items.Add(new LanguageInfoItem(item, false));
        }

        // A null Value falls back to defaultLanguageKey; if both are null nothing is selected.
        var compareValue = (Value ?? defaultLanguageKey)?.Replace('-', '_');
        // For example, Value "pt-BR" becomes "pt_BR" and matches an item key "PT_br", since case
        // is ignored. If keys repeat, the first match wins.
        _selectedItem = Items.FirstOrDefault(language =>
                                                 string.Equals(language.LanguageKey,
                                                               compareValue,
                                                               StringComparison.OrdinalIgnoreCase));
        // The private property setter also raises SelectedItem, so bound views learn the initial
        // choice.
        if (_selectedItem != null)
            _selectedItem.IsSelected = true;

        // The items' labels and the base texts are localized once before the picker is shown.
        Localize();

        // Set last, so a Value change raised while the constructor runs does not re-resolve the
        // selection; from here on, outside changes of Value do.
        _baseValuePropertyWasSetDirectly = true;
    }

    #endregion

    #region Properties

    public ObservableCollection<LanguageInfoItem> Items
    {
        get => _items;
        set
        {
            if (Equals(_items, value))
            {
                return;
            }

            _items = value;
            RaisePropertyChanged(nameof(Items));
        }
    }

    /// <summary>
    /// This private property is the single place the selection is stored. Setting it raises
    /// SelectedItem, so views update even when UpdateSelectedItem assigns it directly.
    /// </summary>
    private LanguageInfoItem _selectedItem
    {
        get => _item;
        set
        {
            if (Equals(_item, value))
            {
                return;
            }

            _item = value;
            RaisePropertyChanged(nameof(SelectedItem));
            RaisePropertyChanged(nameof(_selectedItem));
        }
    }

    public LanguageInfoItem SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (Equals(SelectedItem, value))
            {
                return;
            }

            // The old item is cleared before the new one is marked, so two items are never flagged
            // at once.
            if (_selectedItem != null)
                _selectedItem.IsSelected = false;
            _selectedItem = value;
            if (_selectedItem != null)
                _selectedItem.IsSelected = true;

            // The flag is lowered so OnValueChanged skips a lookup of the item just chosen, then
            // raised again. For example, picking key "en_GB" writes Value "en-GB", and clearing
            // the selection writes null.
            _baseValuePropertyWasSetDirectly = false;
            Value                            = _selectedItem?.LanguageKey.Replace('_', '-');
            _baseValuePropertyWasSetDirectly = true;

            RaisePropertyChanged(nameof(SelectedItem));
        }
    }

    #endregion

    #region Methods

    public override void Localize()
    {
        // Items are localized before the base so that their texts are current when the base
        // finishes localizing.
        foreach (var item in Items)
        {
            item.TryLocalize();
        }

        base.Localize();
    }

    protected override void OnValueChanged()
    {
        base.OnValueChanged();
        // This is true only for changes of Value that did not come from the SelectedItem setter.
        if (_baseValuePropertyWasSetDirectly)
        {
            UpdateSelectedItem();
            RaisePropertyChanged(nameof(SelectedItem));
        }
        
        // The callback runs on every change of Value, whether it came from the list or from
        // outside.
        _onValueSelected?.Invoke();
    }

    private void UpdateSelectedItem()
    {
        if (_selectedItem != null)
            _selectedItem.IsSelected = false;
        // Unlike the constructor, there is no fallback to a default language key. A Value that
        // matches no item leaves the selection null with no item marked.
        var compareValue = Value?.Replace('-', '_');
        _selectedItem = Items.FirstOrDefault(language =>
                                                 string.Equals(language.LanguageKey,
                                                               compareValue,
                                                               StringComparison.OrdinalIgnoreCase));
        if (_selectedItem != null)
            _selectedItem.IsSelected = true;
    }

    #endregion // Methods

    #region Member vars

    /// <summary>
    /// This stays false until the constructor finishes, and false again only while SelectedItem
    /// writes Value.
    /// </summary>
    private bool         _baseValuePropertyWasSetDirectly;
    private Action       _onValueSelected;
    private ObservableCollection<LanguageInfoItem> _items;
    private LanguageInfoItem _item;
    #endregion // Member vars
}
