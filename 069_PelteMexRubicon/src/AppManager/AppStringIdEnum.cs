namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The strings the app takes from its UI, which may translate them (AppManagerUI.AppStrings).
    /// </summary>
    public enum AppStringIdEnum
    {
        LogInTemplateName,
        EnableSymbolsTemplateName
    }
}
