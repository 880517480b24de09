using System;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// Activity conversion as the activity's UI (JavaScript) calls it; the C# side names only its
    /// Dispose, and it holds nothing to let go of.
    /// </summary>
    [RubiconObjectProxyable]
    public class ActivityConverterInterface : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
