using System;
using PelteMex.Interfaces;

namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// Stand-in for the host's message box: there is no window here, so the message is written to
    /// the console and the box reads as closed with OK, or with Cancel where it offers a choice.
    /// </summary>
    public static class MessageBox
    {
        public static DialogReturn Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Console.WriteLine(caption + ": " + text);
            return buttons == MessageBoxButtons.OK ? DialogReturn.OK : DialogReturn.Cancel;
        }

        /// <summary>
        /// The same box with the buttons' own text keys, given in the order Cancel, No, Yes.
        /// </summary>
        public static DialogReturn Show(string text, string caption, MessageBoxButtons buttons, string[] buttonTexts)
        {
            return Show(text, caption, buttons, MessageBoxIcon.None);
        }
    }
}
