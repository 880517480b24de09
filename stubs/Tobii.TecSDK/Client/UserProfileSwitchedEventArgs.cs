// Stand-in for the TecSDK eye-tracker client SDK: raised when another profile became current.
using System;

namespace Tobii.TecSDK.Client
{
    public class UserProfileSwitchedEventArgs : EventArgs
    {
    }
}
