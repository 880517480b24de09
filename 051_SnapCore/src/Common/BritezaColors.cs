using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;

namespace Snap.Core.Common
{
	/// <summary>
	/// Process-wide palette that maps each named color to its ARGB value and back. Every entry is
	/// registered once, by the static property initializers below, when the type is first used. Get
	/// is private, so nothing outside this class adds names.
	/// </summary>
	public class BritezaColors
	{
		/// <summary>
		/// Looked up both ways: by name when registering in Get, and by ARGB value in GetName. Keep
		/// every ARGB value distinct, because a value shared by two names can map back to only one
		/// of them.
		/// </summary>
		private readonly Map<string, int> _colors;

		/// <summary>
		/// This must stay the first static initializer. Static initializers run in textual order
		/// and every color below calls Instance.Get. A color declared above this line would see a
		/// null Instance, and type initialization would fail with a TypeInitializationException.
		/// </summary>
		public static BritezaColors Instance { get; } = new BritezaColors();

		/// <summary>
		/// Private so the palette exists exactly once; the only instance is the one created by the
		/// Instance initializer.
		/// </summary>
		private BritezaColors()
		{
			// The map starts empty and is filled as each color initializer runs, in declaration
			// order.
			_colors = new Map<string, int>();
		}

		/// <summary>
		/// Enumerates colors present in the color dictionary.
		/// </summary>
		public IEnumerable<BritezaColor> Colors => _colors.Forward.Values.Select(value => new BritezaColor(value));

		/// <summary>
		/// Gets color name.
		/// </summary>
		public static string CustomColorName => Snap.Core.Locale.Strings.Custom;

		/// <summary>
		/// Gets name of the given color.
		/// </summary>
		/// <param name="color"> Instance of BritezaColor</param>
		/// <returns>Name (string) corresponding BritezaColor</returns>
		public string GetName(BritezaColor color)
		{
			// A null color has no name.
			if (color == null)
			{
				return null;
			}

			// Exact match on the full ARGB value, alpha included, so 0x80EE3032 does not resolve
			// to Red (0xFFEE3032). Any value not registered here, such as a user-picked color,
			// returns null.
			if (!_colors.TryGetValue(color.ARGB, out string name))
			{
				return null;
			}

			return name;
		}

		/// <summary>
		/// Gets colors from color dictionary if present, creates it otherwise.
		/// </summary>
		/// <param name="factory"> Function to convert BritezaColor value(in uint ARGB format) to BritezaColor</param>
		/// <param name="name"> Color name</param>
		/// <returns>BritezaColor instance</returns>
		private BritezaColor Get(System.Func<BritezaColor> factory, string name)
		{
			// If the name is already registered, the stored value wins and the factory is never
			// called. Names come from nameof, so renaming a property changes the name GetName
			// reports for its color.
			if (_colors.TryGetValue(name, out int value))
			{
				// A new BritezaColor is built from the stored value on every hit.
				return new BritezaColor(value);
			}

			// Reached only for a name not yet in the map, so each factory runs at most once.
			var color = factory();

			// Registered under the given name, e.g. "RoyalBlue" for 0xFF0087D2, which GetName
			// later returns for that value.
			_colors.Add(name, color.ARGB);

			return color;
		}

		/// <summary>
		/// White - completely transparent white color
		/// </summary>
		public static BritezaColor Clear { get; } = Instance.Get(() => new BritezaColor(0xFFFFFF), nameof(Clear));

		/// <summary>
		/// Hulk Green #00AF66
		/// </summary>
		public static BritezaColor HulkGreen = Instance.Get(() => new BritezaColor(0xFF00AF66), nameof(HulkGreen));

		/// <summary>
		/// Pure Black #000000
		/// </summary>
		public static BritezaColor PureBlack { get; } = Instance.Get(() => new BritezaColor(0xFF000000), nameof(PureBlack));

		/// <summary>
		/// Black #1C1D1E
		/// </summary>
		public static BritezaColor Black { get; } = Instance.Get(() => new BritezaColor(0xFF1C1D1E), nameof(Black));

		/// <summary>
		/// Charcoal #28262A
		/// </summary>
		public static BritezaColor Charcoal { get; } = Instance.Get(() => new BritezaColor(0xFF28262A), nameof(Charcoal));

		/// <summary>
		/// Iron #343234
		/// </summary>
		public static BritezaColor Iron { get; } = Instance.Get(() => new BritezaColor(0xFF343234), nameof(Iron));

		/// <summary>
		/// Pebble #3F4044
		/// </summary>
		public static BritezaColor Pebble { get; } = Instance.Get(() => new BritezaColor(0xFF3F4044), nameof(Pebble));

		/// <summary>
		/// Smoke #494C4F
		/// </summary>
		public static BritezaColor Smoke { get; } = Instance.Get(() => new BritezaColor(0xFF494C4F), nameof(Smoke));

		/// <summary>
		/// Graphite #504E53
		/// </summary>
		public static BritezaColor Graphite { get; } = Instance.Get(() => new BritezaColor(0xFF504E53), nameof(Graphite));

		/// <summary>
		/// Fog #7C7A7E
		/// </summary>
		public static BritezaColor Fog { get; } = Instance.Get(() => new BritezaColor(0xFF7C7A7E), nameof(Fog));

		/// <summary>
		/// Gray #888A8C
		/// </summary>
		public static BritezaColor Gray { get; } = Instance.Get(() => new BritezaColor(0xFF888A8C), nameof(Gray));

		/// <summary>
		/// Dove #AFB1B3
		/// </summary>
		public static BritezaColor Dove { get; } = Instance.Get(() => new BritezaColor(0xFFAFB1B3), nameof(Dove));

		/// <summary>
		/// Ash #C5C7CA
		/// </summary>
		public static BritezaColor Ash { get; } = Instance.Get(() => new BritezaColor(0xFFC5C7CA), nameof(Ash));

		/// <summary>
		/// Silver #D2D2D2
		/// </summary>
		public static BritezaColor Silver { get; } = Instance.Get(() => new BritezaColor(0xFFD2D2D2), nameof(Silver));

		/// <summary>
		/// Dim #E6E7E8
		/// </summary>
		public static BritezaColor Dim { get; } = Instance.Get(() => new BritezaColor(0xFFE6E7E8), nameof(Dim));

		/// <summary>
		/// Pure White #ffffff
		/// </summary>
		public static BritezaColor PureWhite { get; } = Instance.Get(() => new BritezaColor(0xFFFFFFFF), nameof(PureWhite));

		/// <summary>
		/// White #FDFBFA ( HasSet )
		/// </summary>
		public static BritezaColor White { get; } = Instance.Get(() => new BritezaColor(0xFFFDFBFA), nameof(White));
		
		/// <summary>
		/// Midnight #28434A
		/// </summary>
		public static BritezaColor Midnight { get; } = Instance.Get(() => new BritezaColor(0xFF28434A), nameof(Midnight));

		/// <summary>
		/// Navy #0F4255
		/// </summary>
		public static BritezaColor Navy { get; } = Instance.Get(() => new BritezaColor(0xFF0F4255), nameof(Navy));

		/// <summary>
		/// Blue #0D51D8
		/// </summary>
		public static BritezaColor Blue { get; } = Instance.Get(() => new BritezaColor(0xFF0D51D8), nameof(Blue));

		/// <summary>
		/// Royal Blue #0087D2
		/// </summary>
		public static BritezaColor RoyalBlue { get; } = Instance.Get(() => new BritezaColor(0xFF0087D2), nameof(RoyalBlue));

		/// <summary>
		/// Light Blue #11C2E4
		/// </summary>
		public static BritezaColor LightBlue { get; } = Instance.Get(() => new BritezaColor(0xFF11C2E4), nameof(LightBlue));

		/// <summary>
		/// Sky Blue #65C8F1
		/// </summary>
		public static BritezaColor SkyBlue { get; } = Instance.Get(() => new BritezaColor(0xFF65C8F1), nameof(SkyBlue));

		/// <summary>
		/// Hydrangea #7BA9D3
		/// </summary>
		public static BritezaColor Hydrangea { get; } = Instance.Get(() => new BritezaColor(0xFF7BA9D3), nameof(Hydrangea));

		/// <summary>
		/// Periwinkle #A6D7F5
		/// </summary>
		public static BritezaColor Periwinkle { get; } = Instance.Get(() => new BritezaColor(0xFFA6D7F5), nameof(Periwinkle));

		/// <summary>
		/// Pale Blue #E6EBFA
		/// </summary>
		public static BritezaColor PaleBlue { get; } = Instance.Get(() => new BritezaColor(0xFFE6EBFA), nameof(PaleBlue));

		/// <summary>
		/// Dark Teal #3F788C
		/// </summary>
		public static BritezaColor DarkTeal { get; } = Instance.Get(() => new BritezaColor(0xFF3F788C), nameof(DarkTeal));

		/// <summary>
		/// Teal #419AAC
		/// </summary>
		public static BritezaColor Teal { get; } = Instance.Get(() => new BritezaColor(0xFF419AAC), nameof(Teal));

		/// <summary>
		/// Cyan #0CA5AF
		/// </summary>
		public static BritezaColor Cyan { get; } = Instance.Get(() => new BritezaColor(0xFF0CA5AF), nameof(Cyan));

		/// <summary>
		/// Dark Cyan #0E9F98
		/// </summary>
		public static BritezaColor DarkCyan { get; } = Instance.Get(() => new BritezaColor(0xFF0E9F98), nameof(DarkCyan));

		/// <summary>
		/// Steel Blue #69A0A5
		/// </summary>
		public static BritezaColor SteelBlue { get; } = Instance.Get(() => new BritezaColor(0xFF69A0A5), nameof(SteelBlue));

		/// <summary>
		/// Cadet Blue #8CA79E
		/// </summary>
		public static BritezaColor CadetBlue { get; } = Instance.Get(() => new BritezaColor(0xFF8CA79E), nameof(CadetBlue));

		/// <summary>
		/// SeaFoam #ABCBD1 ( HasSet)
		/// </summary>
		public static BritezaColor SeaFoam { get; } = Instance.Get(() => new BritezaColor(0xFFABCBD1), nameof(SeaFoam));
		
		/// <summary>
		/// Glacier  #99D2D8
		/// </summary>
		public static BritezaColor Glacier { get; } = Instance.Get(() => new BritezaColor(0xFF99D2D8), nameof(Glacier));

		/// <summary>
		/// Powder Blue #D0EAF1
		/// </summary>
		public static BritezaColor PowderBlue { get; } = Instance.Get(() => new BritezaColor(0xFFD0EAF1), nameof(PowderBlue));

		/// <summary>
		/// Pale Cyan #E6F8FA
		/// </summary>
		public static BritezaColor PaleCyan { get; } = Instance.Get(() => new BritezaColor(0xFFE6F8FA), nameof(PaleCyan));

		/// <summary>
		/// Dark Green #00693B
		/// </summary>
		public static BritezaColor DarkGreen { get; } = Instance.Get(() => new BritezaColor(0xFF00693B), nameof(DarkGreen));

		/// <summary>
		/// Forest #008759
		/// </summary>
		public static BritezaColor Forest { get; } = Instance.Get(() => new BritezaColor(0xFF008759), nameof(Forest));

		/// <summary>
		/// Light Green #439E4F
		/// </summary>
		public static BritezaColor LightGreen { get; } = Instance.Get(() => new BritezaColor(0xFF439E4F), nameof(LightGreen));

		/// <summary>
		/// Dark Olive #55713E
		/// </summary>
		public static BritezaColor DarkOlive { get; } = Instance.Get(() => new BritezaColor(0xFF55713E), nameof(DarkOlive));

		/// <summary>
		/// Light Olive #688F25
		/// </summary>
		public static BritezaColor LightOlive { get; } = Instance.Get(() => new BritezaColor(0xFF688F25), nameof(LightOlive));

		/// <summary>
		/// Sea #00AC66
		/// </summary>
		public static BritezaColor SeaGreen { get; } = Instance.Get(() => new BritezaColor(0xFF00AC66), nameof(SeaGreen));

		/// <summary>
		/// Grass #2EF085
		/// </summary>
		public static BritezaColor Grass { get; } = Instance.Get(() => new BritezaColor(0xFF2EF085), nameof(Grass));

		/// <summary>
		/// Mint #64E89F
		/// </summary>
		public static BritezaColor Mint { get; } = Instance.Get(() => new BritezaColor(0xFF64E89F), nameof(Mint));

		/// <summary>
		/// Aqua #79E1BF
		/// </summary>
		public static BritezaColor Aqua { get; } = Instance.Get(() => new BritezaColor(0xFF79E1BF), nameof(Aqua));

		/// <summary>
		/// Sage #A1BC8E
		/// </summary>
		public static BritezaColor Sage { get; } = Instance.Get(() => new BritezaColor(0xFFA1BC8E), nameof(Sage));

		/// <summary>
		/// Pistachio #93C686
		/// </summary>
		public static BritezaColor Pistachio { get; } = Instance.Get(() => new BritezaColor(0xFF93C686), nameof(Pistachio));

		/// <summary>
		/// Pale Green #D1ECC9
		/// </summary>
		public static BritezaColor PaleGreen { get; } = Instance.Get(() => new BritezaColor(0xFFD1ECC9), nameof(PaleGreen));

		/// <summary>
		/// Silver Green #E6FAEA
		/// </summary>
		public static BritezaColor SilverGreen { get; } = Instance.Get(() => new BritezaColor(0xFFE6FAEA), nameof(SilverGreen));

		/// <summary>
		/// Tea #EFFAE1
		/// </summary>
		public static BritezaColor Tea { get; } = Instance.Get(() => new BritezaColor(0xFFEFFAE1), nameof(Tea));

		/// <summary>
		/// Dark Khaki #C5BD93
		/// </summary>
		public static BritezaColor DarkKhaki { get; } = Instance.Get(() => new BritezaColor(0xFFC5BD93), nameof(DarkKhaki));

		/// <summary>
		/// Khaki #E0D7C5
		/// </summary>
		public static BritezaColor Khaki { get; } = Instance.Get(() => new BritezaColor(0xFFE0D7C5), nameof(Khaki));

		/// <summary>
		/// Silk #E2C7BE
		/// </summary>
		public static BritezaColor Silk { get; } = Instance.Get(() => new BritezaColor(0xFFE2C7BE), nameof(Silk));

		/// <summary>
		/// OldRose #D19EA2
		/// </summary>
		public static BritezaColor OldRose { get; } = Instance.Get(() => new BritezaColor(0xFFD19EA2), nameof(OldRose));

		/// <summary>
		/// Sand #F1E0D0
		/// </summary>
		public static BritezaColor Sand { get; } = Instance.Get(() => new BritezaColor(0xFFF1E0D0), nameof(Sand));

		/// <summary>
		/// Cream #FAF9E6
		/// </summary>
		public static BritezaColor Cream { get; } = Instance.Get(() => new BritezaColor(0xFFFAF9E6), nameof(Cream));

		/// <summary>
		/// Vanilla #FFEDB7
		/// </summary>
		public static BritezaColor Vanilla { get; } = Instance.Get(() => new BritezaColor(0xFFFFEDB7), nameof(Vanilla));

		/// <summary>
		/// Lemon #FDF7A1
		/// </summary>
		public static BritezaColor Lemon { get; } = Instance.Get(() => new BritezaColor(0xFFFDF7A1), nameof(Lemon));

		/// <summary>
		/// Banana #FFEA77
		/// </summary>
		public static BritezaColor Banana { get; } = Instance.Get(() => new BritezaColor(0xFFFFEA77), nameof(Banana));

		/// <summary>
		/// Saffron #FFDB72
		/// </summary>
		public static BritezaColor Saffron { get; } = Instance.Get(() => new BritezaColor(0xFFFFDB72), nameof(Saffron));

		/// <summary>
		/// Yellow #FCEB0A ( HasSet)
		/// </summary>
		public static BritezaColor Yellow { get; } = Instance.Get(() => new BritezaColor(0xFFFCEB0A), nameof(Yellow));
		
		/// <summary>
		/// Honey #FFD251
		/// </summary>
		public static BritezaColor Honey { get; } = Instance.Get(() => new BritezaColor(0xFFFFD251), nameof(Honey));

		/// <summary>
		/// Pumpkin #EEBF84
		/// </summary>
		public static BritezaColor Pumpkin { get; } = Instance.Get(() => new BritezaColor(0xFFEEBF84), nameof(Pumpkin));

		/// <summary>
		/// Carrot #FFAA4A
		/// </summary>
		public static BritezaColor Carrot { get; } = Instance.Get(() => new BritezaColor(0xFFFFAA4A), nameof(Carrot));

		/// <summary>
		/// Orange #FEA200 ( HasSet)
		/// </summary>
		public static BritezaColor LightOrange { get; } = Instance.Get(() => new BritezaColor(0xFFFEA200), nameof(LightOrange));


		/// <summary>
		/// Orange #FF8201  ( HasSet )
		/// </summary>
		public static BritezaColor DarkOrange { get; } = Instance.Get(() => new BritezaColor(0xFFFF8201), nameof(DarkOrange));

		/// <summary>
		/// Ginger  #F4B16D
		/// </summary>
		public static BritezaColor Ginger { get; } = Instance.Get(() => new BritezaColor(0xFFF4B16D), nameof(Ginger));

		/// <summary>
		/// Sepia #E2B892
		/// </summary>
		public static BritezaColor Sepia { get; } = Instance.Get(() => new BritezaColor(0xFFE2B892), nameof(Sepia));

		/// <summary>
		/// Mushroom #C48583
		/// </summary>
		public static BritezaColor Mushroom { get; } = Instance.Get(() => new BritezaColor(0xFFC48583), nameof(Mushroom));

		/// <summary>
		/// Salmon #E38960
		/// </summary>
		public static BritezaColor Salmon { get; } = Instance.Get(() => new BritezaColor(0xFFE38960), nameof(Salmon));

		/// <summary>
		/// Light Brown #BB6638
		/// </summary>
		public static BritezaColor LightBrown { get; } = Instance.Get(() => new BritezaColor(0xFFBB6638), nameof(LightBrown));

		/// <summary>
		/// Brown #8B4919
		/// </summary>
		public static BritezaColor Brown { get; } = Instance.Get(() => new BritezaColor(0xFF8B4919), nameof(Brown));

		/// <summary>
		/// Dark Brown #453A33
		/// </summary>
		public static BritezaColor DarkBrown { get; } = Instance.Get(() => new BritezaColor(0xFF453A33), nameof(DarkBrown));

		/// <summary>
		/// Crimson #CD2111
		/// </summary>
		public static BritezaColor Crimson { get; } = Instance.Get(() => new BritezaColor(0xFFCD2111), nameof(Crimson));

		/// <summary>
		/// Red #EE3032
		/// </summary>
		public static BritezaColor Red { get; } = Instance.Get(() => new BritezaColor(0xFFEE3032), nameof(Red));

		/// <summary>
		/// Coral #E1544A
		/// </summary>
		public static BritezaColor Coral { get; } = Instance.Get(() => new BritezaColor(0xFFE1544A), nameof(Coral));

		/// <summary>
		/// Sedona #EA6753
		/// </summary>
		public static BritezaColor Sedona { get; } = Instance.Get(() => new BritezaColor(0xFFEA6753), nameof(Sedona));

		/// <summary>
		/// Blush #E16D63
		/// </summary>
		public static BritezaColor Blush { get; } = Instance.Get(() => new BritezaColor(0xFFE16D63), nameof(Blush));

		/// <summary>
		/// Rust #BA5851
		/// </summary>
		public static BritezaColor Rust { get; } = Instance.Get(() => new BritezaColor(0xFFBA5851), nameof(Rust));

		/// <summary>
		/// Pale Pink #FAE8E8
		/// </summary>
		public static BritezaColor PalePink { get; } = Instance.Get(() => new BritezaColor(0xFFFAE8E8), nameof(PalePink));

		/// <summary>
		/// Pastel Pink #FFD8EB ( HasSet )
		/// </summary>
		public static BritezaColor PastelPink { get; } = Instance.Get(() => new BritezaColor(0xFFFFD8EB), nameof(PastelPink));
		
		/// <summary>
		/// Cotton Candy #E7B5D2
		/// </summary>
		public static BritezaColor CottonCandy { get; } = Instance.Get(() => new BritezaColor(0xFFE7B5D2), nameof(CottonCandy));
		
		/// <summary>
		/// Blossom #E790AA
		/// </summary>
		public static BritezaColor Blossom { get; } = Instance.Get(() => new BritezaColor(0xFFE790AA), nameof(Blossom));

		/// <summary>
		/// Brick #D28787
		/// </summary>
		public static BritezaColor Brick { get; } = Instance.Get(() => new BritezaColor(0xFFD28787), nameof(Brick));

		/// <summary>
		/// Rose #DF7885
		/// </summary>
		public static BritezaColor Rose { get; } = Instance.Get(() => new BritezaColor(0xFFDF7885), nameof(Rose));

		/// <summary>
		/// Mauve #C8687F
		/// </summary>
		public static BritezaColor Mauve { get; } = Instance.Get(() => new BritezaColor(0xFFC8687F), nameof(Mauve));

		/// <summary>
		/// Berry #9C516C
		/// </summary>
		public static BritezaColor Berry { get; } = Instance.Get(() => new BritezaColor(0xFF9C516C), nameof(Berry));

		/// <summary>
		/// Purple #873C57
		/// </summary>
		public static BritezaColor Purple { get; } = Instance.Get(() => new BritezaColor(0xFF873C57), nameof(Purple));

		/// <summary>
		/// Dark Purple #53334B
		/// </summary>
		public static BritezaColor DarkPurple { get; } = Instance.Get(() => new BritezaColor(0xFF53334B), nameof(DarkPurple));

		/// <summary>
		/// Heather #A791A3
		/// </summary>
		public static BritezaColor Heather { get; } = Instance.Get(() => new BritezaColor(0xFFA791A3), nameof(Heather));

		/// <summary>
		/// Iris #AF95D1
		/// </summary>
		public static BritezaColor Iris { get; } = Instance.Get(() => new BritezaColor(0xFFAF95D1), nameof(Iris));

		/// <summary>
		/// Lavender #C2A5E5
		/// </summary>
		public static BritezaColor Lavender { get; } = Instance.Get(() => new BritezaColor(0xFFC2A5E5), nameof(Lavender));

		/// <summary>
		/// Lilac #FCEBF9
		/// </summary>
		public static BritezaColor Lilac { get; } = Instance.Get(() => new BritezaColor(0xFFFCEBF9), nameof(Lilac));

		/// <summary>
		/// Pink #EB7FB1
		/// </summary>
		public static BritezaColor Pink { get; } = Instance.Get(() => new BritezaColor(0xFFEB7FB1), nameof(Pink));

		/// <summary>
		/// Fuchsia #DA3672
		/// </summary>
		public static BritezaColor Fuchsia { get; } = Instance.Get(() => new BritezaColor(0xFFDA3672), nameof(Fuchsia));

		/// <summary>
		/// Violet #AE2981
		/// </summary>
		public static BritezaColor Violet { get; } = Instance.Get(() => new BritezaColor(0xFFAE2981), nameof(Violet));

		/// <summary>
		/// Snow #FEFEFE
		/// </summary>
		public static BritezaColor Snow { get; } = Instance.Get(() => new BritezaColor(0xFFFEFEFE), nameof(Snow));

		/// <summary>
		/// Rice #FAFAFA
		/// </summary>
		public static BritezaColor Rice { get; } = Instance.Get(() => new BritezaColor(0xFFFAFAFA), nameof(Rice));

		/// <summary>
		/// Frost #C6D6E3
		/// </summary>
		public static BritezaColor Frost { get; } = Instance.Get(() => new BritezaColor(0xFFC6D6E3), nameof(Frost));

		/// <summary>
		/// Mist #92ABBF
		/// </summary>
		public static BritezaColor Mist { get; } = Instance.Get(() => new BritezaColor(0xFF92ABBF), nameof(Mist));

		/// <summary>
		/// Ice #EBF2F7
		/// </summary>
		public static BritezaColor Ice { get; } = Instance.Get(() => new BritezaColor(0xFFEBF2F7), nameof(Ice));

		/// <summary>
		/// Heron #70889A
		/// </summary>
		public static BritezaColor Heron { get; } = Instance.Get(() => new BritezaColor(0xFF70889A), nameof(Heron));

		/// <summary>
		/// Dusk #4C6171
		/// </summary>
		public static BritezaColor Dusk { get; } = Instance.Get(() => new BritezaColor(0xFF4C6171), nameof(Dusk));

		/// <summary>
		/// Space #202E39
		/// </summary>
		public static BritezaColor Space { get; } = Instance.Get(() => new BritezaColor(0xFF202E39), nameof(Space));

		/// <summary>
		/// RedCancel #DC5E5E
		/// </summary>
		public static BritezaColor RedCancel { get; } = Instance.Get(() => new BritezaColor(0xFFDC5E5E), nameof(RedCancel));

		/// <summary>
		/// GreenAccept #469475
		/// </summary>
		public static BritezaColor GreenAccept { get; } = Instance.Get(() => new BritezaColor(0xFF469475), nameof(GreenAccept));
		
		/// <summary>
		/// BlueCopyToButtonTopBar #3B79B8
		/// </summary>
		public static BritezaColor BlueCopyToButtonTopBar { get; } = Instance.Get(() => new BritezaColor(0xFF3B79B8), nameof(BlueCopyToButtonTopBar));
		
		/// <summary>
		/// OrangeModelingCountBadge #FFC08A
		/// </summary>
		public static BritezaColor OrangeModelingCountBadge { get; } = Instance.Get(() => new BritezaColor(0xFFFFC08A), nameof(OrangeModelingCountBadge));

		/// <summary>
		/// BlueMarqueeSelectSemiTransparentFill #7F92ABBF
		/// </summary>
		public static BritezaColor BlueMarqueeSelectSemiTransparentFill { get; } = Instance.Get(() => new BritezaColor(0x7F92ABBF), nameof(BlueMarqueeSelectSemiTransparentFill));
		
		/// <summary>
		/// DarkCoral #D75249
		/// </summary>
		public static BritezaColor DarkCoral { get; } = Instance.Get(() => new BritezaColor(0xFFD75249), nameof(DarkCoral));
		
		/// <summary>
		/// DarkSecondaryDisplayMirror #202024
		/// </summary>
		public static BritezaColor DarkSecondaryDisplayMirror { get; } = Instance.Get(() => new BritezaColor(0xFF202024), nameof(DarkSecondaryDisplayMirror));

		/// <summary>
		/// RedVisualTimerSemiTransparentFill #ADFF4A56
		/// </summary>
		public static BritezaColor RedVisualTimerSemiTransparentFill { get; } = Instance.Get(() => new BritezaColor(0xADFF4A56), nameof(RedVisualTimerSemiTransparentFill));

		/// <summary>
		/// PureYellow - Pure Yellow Color
		/// </summary>
		public static BritezaColor PureYellow { get; } = Instance.Get(() => new BritezaColor(0xFFFFFF00), nameof(PureYellow));

		/// <summary>
		/// GreyEditorBackground - for Whiteboard editor background color 
		/// </summary>
		public static BritezaColor GreyEditorBackground { get; } = Instance.Get(() => new BritezaColor(0xFFEBEBF1), nameof(GreyEditorBackground));

		/// <summary>
		/// DimmedButtonOverlay - #80BFBFBF
		/// </summary>
		public static BritezaColor DimmedButtonOverlay { get; } = Instance.Get(() => new BritezaColor(0x80BFBFBF), nameof(DimmedButtonOverlay));

		/// <summary>
		/// WhiteboardBarNewGreen - #CCD692 new message indicator green 
		/// </summary>
		public static BritezaColor WhiteboardBarNewGreen { get; } = Instance.Get(() => new BritezaColor(0xFFCCD692), nameof(WhiteboardBarNewGreen));

		/// <summary>
		/// AtlasGreen - #008357 new Atlas circular logo green
		/// </summary>
		public static BritezaColor AtlasGreen { get; } = Instance.Get(() => new BritezaColor(0xFF008357), nameof(AtlasGreen));

		/// <summary>
		/// IOSDefaultBackground - #EFEFF4 Chat on iOS default background
		/// </summary>
		public static BritezaColor IOSDefaultBackground { get; } = Instance.Get(() => new BritezaColor(0xFFEFEFF4), nameof(IOSDefaultBackground));

		/// <summary>
		/// SkinColor1 - #F5D1B1 Avatar Skin Color 1
		/// </summary>
		public static BritezaColor SkinColor1 { get; } = Instance.Get(() => new BritezaColor(0xFFF5D1B1), nameof(SkinColor1));

		/// <summary>
		/// SkinColor2 - #E8B48F Avatar Skin Color 2
		/// </summary>
		public static BritezaColor SkinColor2 { get; } = Instance.Get(() => new BritezaColor(0xFFE8B48F), nameof(SkinColor2));

		/// <summary>
		/// SkinColor3 - #D39E7C Avatar Skin Color 3
		/// </summary>
		public static BritezaColor SkinColor3 { get; } = Instance.Get(() => new BritezaColor(0xFFD39E7C), nameof(SkinColor3));

		/// <summary>
		/// SkinColor4 - #BB7750 Avatar Skin Color 4
		/// </summary>
		public static BritezaColor SkinColor4 { get; } = Instance.Get(() => new BritezaColor(0xFFBB7750), nameof(SkinColor4));

		/// <summary>
		/// SkinColor5 - #A65C2B Avatar Skin Color 5
		/// </summary>
		public static BritezaColor SkinColor5 { get; } = Instance.Get(() => new BritezaColor(0xFFA65C2B), nameof(SkinColor5));

		/// <summary>
		/// SkinColor6 - #7A4320 Avatar Skin Color 6
		/// </summary>
		public static BritezaColor SkinColor6 { get; } = Instance.Get(() => new BritezaColor(0xFF7A4320), nameof(SkinColor6));

		/// <summary>
		/// HairColor1 - #F0E38E Avatar Hair Color 1
		/// </summary>
		public static BritezaColor HairColor1 { get; } = Instance.Get(() => new BritezaColor(0xFFF0E38E), nameof(HairColor1));

		/// <summary>
		/// HairColor2 - #956849 Avatar Hair Color 2
		/// </summary>
		public static BritezaColor HairColor2 { get; } = Instance.Get(() => new BritezaColor(0xFF956849), nameof(HairColor2));

		/// <summary>
		/// HairColor3 - #573F34 Avatar Hair Color 3
		/// </summary>
		public static BritezaColor HairColor3 { get; } = Instance.Get(() => new BritezaColor(0xFF573F34), nameof(HairColor3));

		/// <summary>
		/// HairColor4 - #971F28 Avatar Hair Color 4
		/// </summary>
		public static BritezaColor HairColor4 { get; } = Instance.Get(() => new BritezaColor(0xFF971F28), nameof(HairColor4));

		/// <summary>
		/// HairColor5 - #020201 Avatar Hair Color 5
		/// </summary>
		public static BritezaColor HairColor5 { get; } = Instance.Get(() => new BritezaColor(0xFF020201), nameof(HairColor5));

		/// <summary>
		/// HairColor6 - #727272 Avatar Hair Color 6
		/// </summary>
		public static BritezaColor HairColor6 { get; } = Instance.Get(() => new BritezaColor(0xFF727272), nameof(HairColor6));

		/// <summary>
		/// BasicGray - #7F7F7F Create Tab - Basic - Line - Gray
		/// </summary>
		public static BritezaColor BasicGray { get; } = Instance.Get(() => new BritezaColor(0xFF7F7F7F), nameof(BasicGray));
		
		/// <summary>
		/// BasicDarkRed - #880015 Create Tab - Basic - Line - Dark Red
		/// </summary>
		public static BritezaColor BasicDarkRed{ get; } = Instance.Get(() => new BritezaColor(0xFF880015), nameof(BasicDarkRed));

		/// <summary>
		/// BasicRed - #ED1C24 Create Tab - Basic - Line - Red
		/// </summary>
		public static BritezaColor BasicRed { get; } = Instance.Get(() => new BritezaColor(0xFFED1C24), nameof(BasicRed));

		/// <summary>
		/// BasicOrange - #FF7F27 Create Tab - Basic - Line - Orange
		/// </summary>
		public static BritezaColor BasicOrange { get; } = Instance.Get(() => new BritezaColor(0xFFFF7F27), nameof(BasicOrange));

		/// <summary>
		/// BasicYellow - #FFF200 Create Tab - Basic - Line - Yellow
		/// </summary>
		public static BritezaColor BasicYellow { get; } = Instance.Get(() => new BritezaColor(0xFFFFF200), nameof(BasicYellow));

		/// <summary>
		/// BasicGreen - #22B14C Create Tab - Basic - Line - Green
		/// </summary>
		public static BritezaColor BasicGreen { get; } = Instance.Get(() => new BritezaColor(0xFF22B14C), nameof(BasicGreen));

		/// <summary>
		/// BasicTurquoise - #00A2E8 Create Tab - Basic - Line - Turquoise
		/// </summary>
		public static BritezaColor BasicTurquoise { get; } = Instance.Get(() => new BritezaColor(0xFF00A2E8), nameof(BasicTurquoise));

		/// <summary>
		/// BasicIndigo - #3F48CC Create Tab - Basic - Line - Indigo
		/// </summary>
		public static BritezaColor BasicIndigo { get; } = Instance.Get(() => new BritezaColor(0xFF3F48CC), nameof(BasicIndigo));

		/// <summary>
		/// BasicPurple - #4900A4 Create Tab - Basic - Line - Purple
		/// </summary>
		public static BritezaColor BasicPurple { get; } = Instance.Get(() => new BritezaColor(0xFF4900A4), nameof(BasicPurple));

		/// <summary>
		/// GrayBlue - #698AA5 Create Tab - Dictionary - Line - Gray - blue
		/// </summary>
		public static BritezaColor GrayBlue { get; } = Instance.Get(() => new BritezaColor(0xFF698AA5), nameof(GrayBlue));
	}
}
