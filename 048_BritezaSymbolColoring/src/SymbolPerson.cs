/*
 * Mutable person record that raises PropertyChanged for its scalar properties and keeps its color
 * sets in an observable collection. It can be built empty, copied deeply from any ISymbolPerson,
 * or filled from given values. It compares to another person field by field, with the color sets
 * taken in order.
 */
using Briteza.SymbolColoring.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Briteza.SymbolColoring
{
    public class SymbolPerson : ISymbolPerson, INotifyPropertyChanged, IEquatable<ISymbolPerson>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _identifier;
        private bool _primary;
        public ObservableCollection<SymbolPersonColors> _colors;

        public SymbolPerson() { }

        public SymbolPerson(ISymbolPerson other)
        {
            _identifier = other.Identifier;
            _primary = other.Primary;

            if (other.Colors != null)
            {
                foreach (var c in other.Colors)
                {
                    // Each color set is copied into a new SymbolPersonColors, so edits to this
                    // copy never reach the source.
                    this.Colors.Add(new SymbolPersonColors(c.SkinColor, c.HairColor, c.InteriorLineColor, c.EyeColor, c.EyeHighlightColor));
                }
            }
        }

        public SymbolPerson(string identifier, bool primary, IEnumerable<SymbolPersonColors> colors)
        {
            _identifier = identifier;
            _primary = primary;
            // The sequence is copied into a new collection; a null sequence leaves the field
            // unset, so the Colors getter creates it on first read.
            if (colors != null)
                _colors = new ObservableCollection<SymbolPersonColors>(colors);
        }

        public string Identifier
        {
            get => _identifier;
            set => SetField(ref _identifier, value);
        }

        public bool Primary
        {
            get => _primary;
            set => SetField(ref _primary, value);
        }

        /// <summary>
        /// Exposes the same ObservableCollection instance, so items added through Colors are
        /// visible through the interface.
        /// </summary>
        IReadOnlyCollection<ISymbolPersonColors> ISymbolPerson.Colors => Colors;

        /// <summary>
        /// Created on first read, so Colors is never null; additions raise the collection's own
        /// change events, not PropertyChanged.
        /// </summary>
        public ObservableCollection<SymbolPersonColors> Colors => _colors ?? (_colors = new ObservableCollection<SymbolPersonColors>());

        public bool Equals(ISymbolPerson other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other is null)
                return false;

            if (!String.Equals(Identifier, other.Identifier, StringComparison.Ordinal))
                return false;

            if (Primary != other.Primary)
                return false;

            if (Colors.Count != other.Colors.Count)
                return false;

            // The comparison is pairwise and order-sensitive: sets [a, b] and [b, a] differ, and a
            // null entry matches only a null entry.
            if (!Colors.Zip(other.Colors, (a, b) => a?.Equals(b) ?? b is null).All(e => e))
                return false;

            return true;
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes under the default comparer;
        /// the caller's property name fills propertyName.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
