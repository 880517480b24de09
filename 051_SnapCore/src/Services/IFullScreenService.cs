using System.ComponentModel;

namespace Snap.Core.Services
{
    /// <summary>
    /// Switches the program's window to and from full screen.
    /// </summary>
    public interface IFullScreenService : INotifyPropertyChanged
    {
        bool FullScreenEnabled { get; set; }
    }
}
