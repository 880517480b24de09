namespace Snap.Windows.WinUI.Common.Common;

/// <summary>
/// Told when the hardware audio jack key is pressed, so the jack state is read again.
/// </summary>
public interface IAudioJackStateHandler
{
    void HandleAudioJackEvent();
}
