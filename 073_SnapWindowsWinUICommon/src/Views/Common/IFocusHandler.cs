/*
 * Contract for reacting to a FocusState, such as focus gained by keyboard or pointer.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    using Snap.Core.Logging;

    public interface IFocusHandler
    {
        void HandleFocus(FocusState focusState); 
	}
}
