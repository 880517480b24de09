using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Emf;

namespace Snap.Core.Common
{
	/// <summary>
	/// Interface for centralizing some shared logic for handling briteza images.  Currently it extracts numerical symbol id from the identifier.
	/// </summary>
	public static class IBritezaImageExtensions
	{
		/// <summary>
		/// Removes every occurrence of the prefix, not only a leading one, then parses. A remainder
		/// that is not an integer yields 0, since TryParse sets the result to 0 on failure.
		/// </summary>
		public static int GetLibrarySymbolId(this IBritezaImage instance)
		{
			int.TryParse(instance.Identifier.Replace(LibrarySymbolImageConstants.SymbolIdentifierPrefix, ""),
					out var symbolId);
			return symbolId;
		}

		public static bool IsEmbeddedLibrarySymbol(this IBritezaImage instance)
		{
			return instance.Identifier.StartsWith(LibrarySymbolImageConstants.SymbolIdentifierPrefix);
		}

		/// <summary>
		/// Colorizes the image by replacing the <paramref name="fromColor"/> with the <paramref name="toColor"/> color.
		/// </summary>
		public static IBritezaImage TryColorize(this IBritezaImage instance, BritezaColor fromColor, BritezaColor toColor)
		{
			// A null instance, or data that is not a Windows metafile, is returned unchanged.
			// Reading Data here can trigger a lazy load.
			if (instance != null && EmfWmfColorScanner.IsWindowsMetafile(instance.Data))
			{
				var colorReplacementInfo = new SymbolColorReplacementInfo(instance.Identifier,
					(fromColor.ToSymbolColor().Value, toColor.ToSymbolColor().Value)
					);

				// The factory is resolved on every call, so whichever implementation is registered
				// at that moment is used.
				return CoreIoc.Provider.Resolve<IColorizedImageFactory>()
					.Create(instance, colorReplacementInfo);
			}

			return instance;
		}
	}
}
