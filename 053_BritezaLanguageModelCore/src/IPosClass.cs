using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	/// <summary>
	/// Enumerating a class yields its subclasses.
	/// </summary>
	public interface IPosClass : IEnumerable<IPosSubclass>
    {
        string Name { get; }
    }

	public interface IPosSubclass
	{
		string Name { get; }

		/// <summary>
		/// The owning class name, so a subclass can be compared as a string.
		/// </summary>
		string ClassName { get; }
	}

	// The intent of these classes is if both the Lexicon and the PosTagger support IPosClass and IPosSubclass they are equal (same type)
	// If they support them but are not equal, we can still compare them by converting them to strings, which is the misc class name.
	// If they do not support them we fall back to just list of strings.
}
