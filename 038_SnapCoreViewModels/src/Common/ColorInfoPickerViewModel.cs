/*
 * Drives a color picker bound to an IColorInfo property. It shows an optional presets list and a
 * main list made of a New Color entry, an optional No Color entry, the user's custom palette and
 * the fixed colors. The custom block stays in sync with the writable palette through a weak
 * subscription to its collection changes, offset by where the block starts in the list. Choosing
 * the New Color entry opens a custom color dialog instead of changing the value; confirming it
 * adds the color to the palette and selects it. Editing a custom entry opens a menu whose
 * confirmation removes it from the palette and, if it was selected, falls back to another color.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using MvvmCross.Commands;
using MvvmCross.WeakSubscription;

using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Models;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Common
{
    public class ColorInfoPickerViewModel : LocalizablePropertyViewModel<IColorInfo>
    {
        /// <summary>
        /// Lazy, so the dialog presenter is resolved only when a dialog is first shown.
        /// </summary>
        private readonly Lazy<IDialogPresenter> _dialogPresenter;
        /// <summary>
        /// Custom colors are added to and removed from this palette; the picker list follows those
        /// changes through ObservableColors.
        /// </summary>
        private readonly IWritableColorPalette _colorPalette;

        /// <summary>
        /// Marks entries that come from the custom palette; CanEditColor relies on this type. Its
        /// fixed name means it never equals an unnamed ConcreteColor of the same ARGB.
        /// </summary>
        private class CustomColor : ConcreteColor
        {
            public CustomColor(BritezaColor color)
                : base(color, BritezaColors.CustomColorName)
            {
            }
        }

        private class ObservableColors : ObservableCollection<IColorInfo>
        {
            /// <summary>
            /// -1 until a palette is added; afterwards it is the list index of the palette's first
            /// color.
            /// </summary>
            private int _paletteIndex = -1;

            /// <summary>
            /// Only one palette may be added; a second call throws. Its colors are appended at the
            /// current end. For example, with NewColor and NoColor already present, _paletteIndex
            /// becomes 2 and palette index 0 maps to list index 2.
            /// </summary>
            public void AddOnce(IWritableColorPalette palette)
            {
                if (_paletteIndex >= 0)
                {
                    throw new InvalidOperationException("can only added an observable color palette once");
                }

                _paletteIndex = Count;
                // The weak subscription keeps the palette from holding this collection alive.
                // Subscribing before copying means palette indices line up with list indices from
                // the start.
                palette.Colors.WeakSubscribe(OnPaletteColorsChanged);

                foreach (BritezaColor color in palette.Colors)
                {
                    Add(new CustomColor(color));
                }
            }

            private void OnPaletteColorsChanged(object sender, NotifyCollectionChangedEventArgs args)
            {
                // Only Add, Remove and Move are mapped; any other action, such as Replace or
                // Reset, leaves the list as it is.
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    {
                        // Each palette index is shifted by _paletteIndex; for example, a color
                        // inserted at palette index 1 with _paletteIndex 2 lands at list index 3.
                        for (var i = 0; i < args.NewItems.Count; i++)
                        {
                            // Items that are not a BritezaColor are skipped.
                            if (args.NewItems[i] is BritezaColor color)
                            {
                                InsertItem(args.NewStartingIndex + i + _paletteIndex,
                                           new CustomColor(color));
                            }
                        }
                    }
                        break;

                    case NotifyCollectionChangedAction.Remove:
                    {
                        // Removed palette positions are translated to list positions with the same
                        // offset as additions.
                        for (var i = 0; i < args.OldItems.Count; i++)
                        {
                            RemoveItem(args.OldStartingIndex + i + _paletteIndex);
                        }
                    }
                        break;

                    // A move is replayed as a removal at the old position followed by an insertion
                    // at the new one, reusing the two cases above.
                    case NotifyCollectionChangedAction.Move:
                    {
                        OnPaletteColorsChanged(this,
                                               new NotifyCollectionChangedEventArgs(
                                                   NotifyCollectionChangedAction.Remove,
                                                   args.OldItems,
                                                   args.OldStartingIndex));

                        OnPaletteColorsChanged(this,
                                               new NotifyCollectionChangedEventArgs(
                                                   NotifyCollectionChangedAction.Add,
                                                   args.NewItems,
                                                   args.NewStartingIndex));
                    }
                        break;
                }
            }
        }

        /// <summary>
        /// Static cache shared by every picker: it is built on first use from ColorPalette.Colors
        /// without Clear, and all instances get the same list object.
        /// </summary>
        private static List<IColorInfo> _colorPaletteInfo;

        private static List<IColorInfo> ColorPaletteInfo
        {
            get
            {
                List<IColorInfo> colors = _colorPaletteInfo ?? (
                    _colorPaletteInfo = ColorPalette.Colors.Except(BritezaColors.Clear.AsEnumerable())
                                                    .Select(c => (IColorInfo)new ConcreteColor(c))
                                                    .ToList());

                return colors;
            }
        }

        /// <summary>
        /// Set while the new-color dialog is open and reset to null when it closes.
        /// </summary>
        private CustomColorDialogViewModel _newColorDialog;

        private string _presetColors;
        private string _colors;
        private ColorInfoCollectionViewModel _presetsColorsViewModel;
        private ColorInfoCollectionViewModel _colorsViewModel;
        private CustomColorEditMenuViewModel _customColorEditMenuViewModel;

        /// <summary>
        /// Uses no presets, the default colors and the persisted custom palette, and allows No
        /// Color.
        /// </summary>
        public ColorInfoPickerViewModel(object propertyObject,
                                        string colorProperty,
                                        string titleKey,
                                        string parentTitleKey)
            : this(propertyObject, colorProperty,
                   titleKey, parentTitleKey,
                   (IEnumerable<IColorInfo>) null, null,
                   null, true)
        {
        }

        public ColorInfoPickerViewModel(object propertyObject,
                                        string colorProperty,
                                        string titleKey,
                                        string parentTitleKey,
                                        IEnumerable<IColorInfo> presets,
                                        IWritableColorPalette colorPalette,
                                        bool allowNoColor)
            : this(propertyObject, colorProperty,
                   titleKey, parentTitleKey,
                   presets, null, colorPalette, allowNoColor)
        {
        }

        /// <summary>
        /// Wraps the plain colors as ConcreteColor entries, with no presets and the default
        /// persisted palette.
        /// </summary>
        public ColorInfoPickerViewModel(object propertyObject,
                                        string colorProperty,
                                        string titleKey,
                                        string parentTitleKey,
                                        IEnumerable<BritezaColor> colors,
                                        bool allowNoColor)
            : this(propertyObject, colorProperty,
                   titleKey, parentTitleKey,
                   colors.Select(c => (IColorInfo) new ConcreteColor(c)), null,
                   null, allowNoColor)
        {
        }

        public ColorInfoPickerViewModel(object propertyObject,
                                        string colorProperty,
                                        string titleKey,
                                        string parentTitleKey,
                                        IEnumerable<BritezaColor> colors,
                                        IWritableColorPalette colorPalette,
                                        bool allowNoColor)
            : this(propertyObject, colorProperty,
                   titleKey, parentTitleKey,
                   colors.Select(c => (IColorInfo) new ConcreteColor(c)), null,
                   colorPalette, allowNoColor)
        {
        }

        /// <summary>
        /// All other constructors funnel into this one, which builds both lists and the edit
        /// command.
        /// </summary>
        public ColorInfoPickerViewModel(object propertyObject,
                                        string colorProperty,
                                        string titleKey,
                                        string parentTitleKey,
                                        IEnumerable<IColorInfo> presets,
                                        IEnumerable<IColorInfo> colors,
                                        IWritableColorPalette colorPalette,
                                        bool allowNoColor)
            : base(propertyObject,
                   colorProperty,
                   titleKey,
                   parentTitleKey)
        {
            // Null colors selects the shared default list. Given colors are filtered to
            // ConcreteColor entries other than Clear, so NoColor, NewColor or image entries passed
            // here are dropped; the query is deferred until CreateObservableColors enumerates it.
            if (colors == null)
            {
                colors = ColorPaletteInfo;
            }
            else
            {
                colors = colors.OfType<ConcreteColor>()
                               .Where(info => info.Color.ARGB != BritezaColors.Clear.ARGB);
            }

            if (colorPalette == null)
            {
                // Without a palette argument, custom colors are kept in the global settings under
                // this key.
                colorPalette = new PersistedCustomColorPalette(CoreIoc.Provider.Resolve<IGlobalSettings>(),
                                                               "SerializedCustomColors");
            }

            _colorPalette = colorPalette;
            _dialogPresenter = new Lazy<IDialogPresenter>(() => CoreIoc.Provider.Resolve<IDialogPresenter>());

            if (presets != null)
            {
                // Presets bind to this view model's ColorInfo, as the main list does, so picking
                // in either list sets the same value.
                PresetColorsViewModel = new ColorInfoCollectionViewModel(this,
                                                                         nameof(ColorInfo),
                                                                         presets);
            }
            
            ColorsViewModel = new ColorInfoCollectionViewModel(this,
                                                               nameof(ColorInfo),
                                                               CreateObservableColors(presets, colors, allowNoColor));

            // The command is enabled only for CustomColor entries.
            EditCustomColorCommand = new MvxCommand<IColorInfo>(EditCustomColor, CanEditColor);

            Localize();
        }

        /// <summary>
        /// Reads and writes the base Value, except that a NewColor entry is never stored.
        /// </summary>
        public IColorInfo ColorInfo
        {
            get => Value;
            set
            {
                if (Equals(ColorInfo, value))
                {
                    return;
                }

                // The dialog starts from Clear, and the value changes only later, when the dialog
                // closes with Ok.
                if (value is NewColor)
                {
                    _newColorDialog = new CustomColorDialogViewModel(BritezaColors.Clear,
                                                                     OnNewColorDialogClosed);

                    _dialogPresenter.Value.ShowDialog(new StandardDialogInfo(_newColorDialog));
                }
                else
                {
                    Value = value;
                }

                // Raised in both branches; after a NewColor pick, bound views re-read ColorInfo
                // and get back the unchanged previous value.
                RaisePropertyChanged(nameof(ColorInfo));
            }
        }

        public string PresetColorsTitle
        {
            get => _presetColors;
            private set
            {
                if (string.Equals(_presetColors, value, StringComparison.Ordinal))
                {
                    return;
                }

                _presetColors = value;
                RaisePropertyChanged(nameof(PresetColorsTitle));
            }
        }

        public string ColorsTitle
        {
            get => _colors;
            private set
            {
                if (string.Equals(_colors, value, StringComparison.Ordinal))
                {
                    return;
                }

                _colors = value;
                RaisePropertyChanged(nameof(ColorsTitle));
            }
        }

        /// <summary>
        /// True only when presets were supplied.
        /// </summary>
        public bool ShowPresetColors => PresetColorsViewModel != null;

        public IMvxCommand<IColorInfo> EditCustomColorCommand { get; }

        public ColorInfoCollectionViewModel PresetColorsViewModel
        {
            get => _presetsColorsViewModel;
            private set
            {
                if (Equals(_presetsColorsViewModel, value))
                {
                    return;
                }

                _presetsColorsViewModel = value;
                // ShowPresetColors is derived from this property, so its change is raised too.
                RaisePropertyChanged(nameof(ShowPresetColors));
                RaisePropertyChanged(nameof(PresetColorsViewModel));
            }
        }

        public ColorInfoCollectionViewModel ColorsViewModel
        {
            get => _colorsViewModel;

            private set
            {
                if (Equals(_colorsViewModel, value))
                {
                    return;
                }

                _colorsViewModel = value;
                RaisePropertyChanged(nameof(ColorsViewModel));
            }
        }

        public CustomColorEditMenuViewModel CustomColorEditMenuViewModel
        {
            get => _customColorEditMenuViewModel;
            private set
            {
                if (Equals(_customColorEditMenuViewModel, value))
                {
                    return;
                }
                _customColorEditMenuViewModel = value;
                RaisePropertyChanged(nameof(CustomColorEditMenuViewModel));
            }
        }

        public bool CanEditColor(IColorInfo colorInfo)
        {
            return colorInfo is CustomColor;
        }

        public override void Localize()
        {
            base.Localize();
            PresetColorsTitle = Strings.PresetColorsTitle;
            ColorsTitle = Strings.OtherColorsTitle;
        }

        /// <summary>
        /// The edit menu is exposed through CustomColorEditMenuViewModel for the view to bind.
        /// </summary>
        private void EditCustomColor(IColorInfo info)
        {
            CustomColorEditMenuViewModel = new CustomColorEditMenuViewModel(info, OnEditCustomColorDialogClosed);
        }

        /// <summary>
        /// On Ok for a CustomColor, the color is removed from the palette, which through the
        /// subscription also removes its entry from the main list. If it was the selection, the
        /// first preset or else the first ConcreteColor in the main list is chosen, which skips the
        /// leading NewColor and NoColor entries.
        /// </summary>
        private void OnEditCustomColorDialogClosed(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                if (CustomColorEditMenuViewModel.CustomColorToEdit is CustomColor color)
                {
                    _colorPalette.RemoveColor(color.Color);

                    // ConcreteColor equality compares ARGB and name, so this matches the selected
                    // custom entry even if it is a different instance.
                    if (CustomColorEditMenuViewModel.CustomColorToEdit.Equals(ColorInfo))
                    {
                        if (PresetColorsViewModel != null)
                        {
                            ColorInfo = PresetColorsViewModel.Colors.First();
                        }
                        else
                        {
                            ColorInfo = ColorsViewModel.Colors.First(info => info is ConcreteColor);
                        }
                    }
                }
            }

            // Cleared on every result, so the menu goes away after both delete and cancel.
            CustomColorEditMenuViewModel = null;
        }

        /// <summary>
        /// On Ok, the color is added to the palette only if no ConcreteColor in the main list
        /// already has its ARGB, and then it is selected. The dialog is closed and forgotten on any
        /// result.
        /// </summary>
        private void OnNewColorDialogClosed(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                if (!ColorsViewModel.Contains(_newColorDialog.CurrentColor))
                {
                    _colorPalette.AddOrMoveToFront(_newColorDialog.CurrentColor);
                }
                // A new CustomColor instance is created here; it still equals the palette's entry
                // because equality uses ARGB and name.
                ColorInfo = new CustomColor(_newColorDialog.CurrentColor);
            }

            _dialogPresenter.Value.CloseDialog(_newColorDialog);
            _newColorDialog = null;
        }

        /// <summary>
        /// The resulting order is NewColor, then an optional NoColor, then the palette block, then
        /// the fixed colors. For example, with allowNoColor true and no NoColor supplied, the list
        /// is [NewColor, NoColor, palette..., fixed...] and the palette offset is 2.
        /// </summary>
        private ObservableColors CreateObservableColors(IEnumerable<IColorInfo> presets,
                                                        IEnumerable<IColorInfo> colors,
                                                        bool allowNoColor)
        {
            // Prevents a second No Color entry. Because the constructor keeps only ConcreteColor
            // entries in colors, in practice only presets can supply one.
            bool HasNoColor()
            {
                if (presets != null && presets.Any(info => info is NoColor))
                {
                    return true;
                }

                return colors.Any(info => info is NoColor);
            }

            var observableColors = new ObservableColors();
            observableColors.Add(new NewColor());

            if (allowNoColor && !HasNoColor())
            {
                observableColors.Add(new NoColor());
            }

            // Must run before the fixed colors are appended, because the palette offset is taken
            // from the count at this moment.
            observableColors.AddOnce(_colorPalette);

            foreach (IColorInfo color in colors)
            {
                observableColors.Add(color);
            }

            return observableColors;
        }
    }
}
