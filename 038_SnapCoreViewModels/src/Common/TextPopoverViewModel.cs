/*
 * Holds the text for a popover and forwards Close to the action its creator supplied. The text is
 * set once in the constructor, since its setter is private.
 */
using System;
using System.Linq.Expressions;

namespace Snap.Core.ViewModels.Common
{
    public class TextPopoverViewModel : SnapViewModelBase
    {
        private readonly Action _close;

        public TextPopoverViewModel(string text, Action close)
        {
            Text = text;
            _close = close;
        }

        private string text;
        public string Text
        {
            get {
                return text;
            }

            private set {
                if (string.Equals(text, value, StringComparison.Ordinal))
                {
                    return;
                }

                text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        public void Close()
        {
            // Invokes the creator's callback each time Close is called.
            _close();
        }
    }
}
