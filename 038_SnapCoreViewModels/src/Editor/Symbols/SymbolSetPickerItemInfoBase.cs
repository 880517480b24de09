/*
 * Abstract base for picker entries, giving each a kind and a Guid. Localize and Dispose(bool)
 * default to doing nothing; public Dispose calls Dispose(true) and suppresses finalization.
 */
using System;
using System.ComponentModel;
using PropertyChanged;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.Symbols
{
    public abstract class SymbolSetPickerItemInfoBase : ILocalizable, IDisposable
    {
        public abstract SymbolSetItemPickerType Type { get; }
            
        public abstract Guid Guid { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Localize() { }

        protected virtual void Dispose(bool disposing) { }
    }
}
