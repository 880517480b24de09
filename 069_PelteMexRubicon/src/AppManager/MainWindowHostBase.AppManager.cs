namespace PelteMex.Rubicon.AppManager
{
    public abstract partial class MainWindowHostBase
    {
        /// <summary>
        /// Reads the current input method's settings in again; nothing happens without one.
        /// </summary>
        public virtual void ReloadInputMethod()
        {
            CurrentInputMethod?.ReloadSettings();
        }
    }
}
