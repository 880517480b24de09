/*
 * Defines the fixed scan group color palette as named static colors, and registers each one in a
 * single shared name-to-ARGB map that Colors exposes to pickers. ScanGroupDefaultOrderedColors
 * lists the same fourteen colors in a preferred order. The two overlay colors stay outside the
 * map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.ScanGroupEditor;

public class ScanGroupEditorColors
{
    /// <summary>
    /// Maps each name to its ARGB value; it is filled only through Get, during static
    /// initialization of the color properties.
    /// </summary>
    private readonly Map<string, int> _colors;

    private ScanGroupEditorColors()
    {
        _colors = new Map<string, int>();
    }

    /// <summary>
    /// Builds a new list on every access; this runs after static initialization, so each entry
    /// holds its registered value.
    /// </summary>
    public static IEnumerable<BritezaColor> ScanGroupDefaultOrderedColors => new List<BritezaColor>
    {
        DarkPink,
        ForestGreen,
        Red,
        LightBlue,
        Purple,
        Orange,
        LightPink,
        DarkBlue,
        Brown,
        RedPink,
        LimeGreen,
        SkyBlue,
        PinkPurple,
        Yellow
    };

    /// <summary>
    /// This must stay above the color properties. Static initializers run in textual order, and
    /// each color calls Instance.Get, which would hit a null Instance if this were declared later.
    /// </summary>
    public static ScanGroupEditorColors Instance { get; } = new ();

    public static BritezaColor LimeGreen { get; } = Instance.Get(() => new BritezaColor(0xFF5CF157), nameof(LimeGreen));

    public static BritezaColor ForestGreen { get; } = Instance.Get(() => new BritezaColor(0xFF5CC558), nameof(ForestGreen));

    public static BritezaColor LightBlue { get; } = Instance.Get(() => new BritezaColor(0xFF45A5F9), nameof(LightBlue));

    public static BritezaColor SkyBlue { get; } = Instance.Get(() => new BritezaColor(0xFF45D9E3), nameof(SkyBlue));

    public static BritezaColor DarkBlue { get; } = Instance.Get(() => new BritezaColor(0xFF575CF1), nameof(DarkBlue));

    public static BritezaColor Purple { get; } = Instance.Get(() => new BritezaColor(0xFFA457F1), nameof(Purple));

    public static BritezaColor PinkPurple { get; } = Instance.Get(() => new BritezaColor(0xFFD870FC), nameof(PinkPurple));

    public static BritezaColor LightPink { get; } = Instance.Get(() => new BritezaColor(0xFFFF94F4), nameof(LightPink));

    public static BritezaColor DarkPink { get; } = Instance.Get(() => new BritezaColor(0xFFF157E1), nameof(DarkPink));

    public static BritezaColor RedPink { get; } = Instance.Get(() => new BritezaColor(0xFFF15786), nameof(RedPink));

    public static BritezaColor Red { get; } = Instance.Get(() => new BritezaColor(0xFFF15757), nameof(Red));
        
    public static BritezaColor Yellow { get; } = Instance.Get(() => new BritezaColor(0xFFD8CB19), nameof(Yellow));
    
    public static BritezaColor Orange { get; } = Instance.Get(() => new BritezaColor(0xFFF99836), nameof(Orange));
    
    public static BritezaColor Brown { get; } = Instance.Get(() => new BritezaColor(0xFFC48547), nameof(Brown));
    
    /// <summary>
    /// Created directly rather than through Get, so neither overlay color appears in Colors.
    /// </summary>
    public static BritezaColor BarOverlayColor { get; } = new BritezaColor(0, 0, 0, 160);
    
    public static BritezaColor PageOverlayColor { get; } = new BritezaColor(0, 0, 0, 80);

    public IEnumerable<BritezaColor> Colors => _colors.Forward.Values.Select(value => new BritezaColor(value));

    /// <summary>
    /// Returns the stored color when the name is already registered, so the factory runs at most
    /// once per name and a repeated name never reaches Add.
    /// </summary>
    private BritezaColor Get(Func<BritezaColor> factory, string name)
    {
        if (_colors.TryGetValue(name, out int value))
            return new BritezaColor(value);

        var color = factory();
        _colors.Add(name, color.ARGB);
        return color;
    }
}
