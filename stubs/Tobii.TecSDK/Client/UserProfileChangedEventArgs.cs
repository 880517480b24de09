// Stand-in for the TecSDK eye-tracker client SDK: raised when the current profile was updated.
using System;

namespace Tobii.TecSDK.Client
{
    public class UserProfileChangedEventArgs : EventArgs
    {
    }
}
