using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Newtonsoft.Json;
using Snap.Core.Common;

namespace Snap.Core.Models
{
    /// <summary>
    /// A color palette backed by a <see cref="string"/> property
    /// </summary>
    public class PersistedCustomColorPalette : IWritableColorPalette
    {
        private readonly ILogger _logger;
        private readonly ObservableCollection<BritezaColor> _colors;
        private readonly IPersistable _paletteOwner;

        private readonly PropertyInfo _palettePropertyInfo;

        /// <summary>
        /// A <see cref="ReadOnlyObservableCollection{T}"/> of recent custom colors
        /// </summary>
        public ReadOnlyObservableCollection<BritezaColor> Colors { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistedCustomColorPalette"/> class.
        /// </summary>
        /// <param name="colorPropertyOwner">Property file containing the custom colors</param>
        /// <param name="colorPropertyName">The name of the property that will store the custom colors</param>
        public PersistedCustomColorPalette(IPersistable colorPropertyOwner, string colorPropertyName)
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<PersistedCustomColorPalette>>();
            _paletteOwner = colorPropertyOwner;
            // The named property is read and written as a string holding a JSON array of colours.
            // A name that is not a property of the owner throws ArgumentException.
            _palettePropertyInfo = _paletteOwner.GetType().GetProperty(colorPropertyName);
            if (_palettePropertyInfo == null)
            {
                throw new ArgumentException($"{nameof(colorPropertyName)}:{colorPropertyName} is not a valid property of {_paletteOwner.GetType().FullName}");
            }

            // Colors wraps _colors, so every change to _colors shows through the read-only view
            // and raises its change events.
            _colors = LoadColors();
            Colors = new ReadOnlyObservableCollection<BritezaColor>(_colors);
        }

        /// <summary>
        /// Adds to the recent custom colors, or moves it to the most recent position if already in list
        /// </summary>
        /// <param name="color"></param>
        public void AddOrMoveToFront(BritezaColor color)
        {
            // A colour already at index 0 stays in place, but the list is still saved.
            var index = _colors.IndexOf(color);
            if (index > 0)
            {
                // move to front
                _colors.Move(index, 0);
            }
            else if (index < 0)
            {
                // add to front
                _colors.Insert(0, color);
            }

            SaveColors();
        }

        /// <summary>
        /// Removes a color from the recent custom color collection
        /// </summary>
        /// <param name="color"></param>
        public void RemoveColor(BritezaColor color)
        {
            // Removing a colour that is not in the list changes nothing but still writes the
            // property and saves the owner.
            _colors.Remove(color);
            SaveColors();
        }

        private void SaveColors()
        {
            // Colours are stored as integers through BritezaColorToIntConverter, the same
            // converter LoadColors uses to read them back.
            var json = JsonConvert.SerializeObject(Colors, new BritezaColorToIntConverter());
            _palettePropertyInfo.SetValue(_paletteOwner, json);
            _paletteOwner.Save(true);
        }

        private ObservableCollection<BritezaColor> LoadColors()
        {
            var json = _palettePropertyInfo.GetValue(_paletteOwner) as string;
            // An empty or unreadable stored value yields an empty palette. A read failure is only
            // logged, and the next save replaces the stored value.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    return JsonConvert.DeserializeObject<ObservableCollection<BritezaColor>>(json, new BritezaColorToIntConverter());
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Failed to load colors from {_paletteOwner.GetType().FullName}.{_palettePropertyInfo.Name}");
                }
            }

            return new ObservableCollection<BritezaColor>();
        }
    }
}
