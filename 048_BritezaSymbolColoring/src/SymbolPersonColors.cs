/*
 * Mutable set of five optional body-part colors for one person, raising PropertyChanged whenever a
 * slot changes value. Equality compares all five slots, and ValidateSymbolPersonColors reports
 * whether any slot is set. SymbolPeopleAnalyzer fills these slots one at a time through the
 * property setters.
 */
using Briteza.SymbolColoring.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Briteza.SymbolColoring
{
    public class SymbolPersonColors : ISymbolPersonColors, INotifyPropertyChanged, IEquatable<ISymbolPersonColors>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private SymbolColor? _skinColor;
        private SymbolColor? _hairColor;
        private SymbolColor? _interiorLineColor;
        private SymbolColor? _eyeColor;
        private SymbolColor? _eyeHighlightColor;

        public SymbolPersonColors() { }

        public SymbolPersonColors(SymbolColor? skinColor, SymbolColor? hairColor, SymbolColor? interiorLineColor, SymbolColor? eyeColor, SymbolColor? eyeHighlightColor)
        {
            _skinColor = skinColor;
            _hairColor = hairColor;
            _interiorLineColor = interiorLineColor;
            _eyeColor = eyeColor;
            _eyeHighlightColor = eyeHighlightColor;
        }

        /// <summary>
        /// Snapshots the other object's values; SymbolColor? is a value type, so later changes to
        /// the source do not show here.
        /// </summary>
        public SymbolPersonColors(ISymbolPersonColors other)
            : this(other.SkinColor, other.HairColor, other.InteriorLineColor, other.EyeColor, other.EyeHighlightColor)
        {
        }

        public SymbolColor? SkinColor
        {
            get => _skinColor;
            // Setting a slot to a color with the same Rgb raises no event, because the nullable
            // default comparer falls back to SymbolColor equality.
            set => SetField(ref _skinColor, value);
        }

        public SymbolColor? HairColor
        {
            get => _hairColor;
            set => SetField(ref _hairColor, value);
        }

        public SymbolColor? InteriorLineColor
        {
            get => _interiorLineColor;
            set => SetField(ref _interiorLineColor, value);
        }

        public SymbolColor? EyeColor
        {
            get => _eyeColor;
            set => SetField(ref _eyeColor, value);
        }

        public SymbolColor? EyeHighlightColor
        {
            get => _eyeHighlightColor;
            set => SetField(ref _eyeHighlightColor, value);
        }

        public bool Equals(ISymbolPersonColors other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other is null)
                return false;

            // Uses static object.Equals on boxed nullables: two nulls match, a null never matches
            // a color, and two colors compare by Rgb.
            return Equals(SkinColor, other.SkinColor) &&
                   Equals(HairColor, other.HairColor) &&
                   Equals(InteriorLineColor, other.InteriorLineColor) &&
                   Equals(EyeColor, other.EyeColor) &&
                   Equals(EyeHighlightColor, other.EyeHighlightColor);
        }

        public static bool ValidateSymbolPersonColors(SymbolPersonColors value)
        {
            // True when at least one slot holds a color; a fully empty set returns false.
            return value.SkinColor.HasValue ||
                   value.HairColor.HasValue ||
                   value.InteriorLineColor.HasValue ||
                   value.EyeColor.HasValue ||
                   value.EyeHighlightColor.HasValue;
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            // The event carries the name that CallerMemberName supplies, for example "HairColor"
            // when the HairColor setter makes the call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
