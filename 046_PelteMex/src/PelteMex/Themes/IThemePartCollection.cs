using System.Collections;

namespace PelteMex.Themes
{
	/// <summary>
	/// The parts of a theme subclass, by part index.
	/// </summary>
	public interface IThemePartCollection : IEnumerable
	{
		int Count { get; }
		IThemePart this[int idx] { get; }
	}
}
