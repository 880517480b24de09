// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.Converters
{
    /// <summary>
    /// Value converters by name.
    /// </summary>
    public interface IMvxValueConverterRegistry
    {
        /// <summary>
        /// Registers the converter under the name, replacing one registered there before.
        /// </summary>
        void AddOrOverwrite(string name, IMvxValueConverter converter);
    }
}
