namespace Snap.Core.Locale;

/// <summary>
/// An object whose strings follow the current language: Localize sets them again from the
/// resources (see LocalizeExtensionMethods.TryLocalize).
/// </summary>
public interface ILocalizable
{
    void Localize();
}
