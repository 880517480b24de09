/*
 * Observable group of picker entries under a localized header. The two constructors differ only in
 * where the header comes from: a key wrapped in DefaultLocalizedTextProvider, or a supplied
 * provider. A null item sequence yields an empty group. Localize refreshes the header and each
 * entry, and Dispose disposes and removes every entry.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PropertyChanged;
using Snap.Core.Locale;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Snap.Core.Utilities;
using Strings = Snap.Core.Locale.Strings;

namespace Snap.Core.ViewModels.Editor.Symbols
{
    public sealed class SymbolSetCategory : ObservableCollection<SymbolSetPickerItemInfoBase>, ILocalizable, IDisposable
    {
        public SymbolSetCategory(
            string headerTextKey,
            IEnumerable<SymbolSetPickerItemInfoBase> symbolSetPickerItems = null)
        {
            HeaderTextLocalizer = new DefaultLocalizedTextProvider(headerTextKey);

            foreach (var gridItem in symbolSetPickerItems ?? Enumerable.Empty<SymbolSetPickerItemInfoBase>())
            {
                this.Add(gridItem);
            }

            Localize();
        }

        public SymbolSetCategory(
            ILocalizedTextProvider headerTextLocalizer,
            IEnumerable<SymbolSetPickerItemInfoBase> symbolSetPickerItems = null)
        {
            HeaderTextLocalizer = headerTextLocalizer;

            foreach (var gridItem in symbolSetPickerItems ?? Enumerable.Empty<SymbolSetPickerItemInfoBase>())
            {
                this.Add(gridItem);
            }

            Localize();
        }

        public string HeaderText { get; private set; }
        public ILocalizedTextProvider HeaderTextLocalizer { get; set; }

        public void Dispose()
        {
            // Iterates a copy, because removing from the collection while enumerating it would
            // throw. Each Remove raises its own collection-changed notification.
            foreach (var item in this.ToList())
            {
                item.Dispose();
                this.Remove(item);
            }
        }

        public void Localize()
        {
            // HeaderTextLocalizer can be replaced at any time, but HeaderText only changes on the
            // next Localize call.
            HeaderText = HeaderTextLocalizer.GetLocalizedText();

            foreach (var item in Items)
            {
                item.Localize();
            }
        }
    }
}
