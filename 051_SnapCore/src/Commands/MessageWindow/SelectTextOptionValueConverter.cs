namespace Snap.Core.Commands.MessageWindow
{
  using Snap.Core.Locale;

  /// <summary>
  /// SelectTextOption değerlerini yerelleştirilmiş metne çevirir.
  /// </summary>
  internal class SelectTextOptionValueConverter:
    LocalizableEnumValueConverter<SelectTextOption>
  {

    #region Constructors

    /// <summary>
    /// ctor
    /// </summary>
    public SelectTextOptionValueConverter()
    {

    }

    #endregion

  }

}
