namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// What a VideoCommand asks of the renderer's video player.
    /// </summary>
    public enum AtomVideoCommandType
    {
        Play,
        Pause,
        Stop,
        Unload,
        JumpForward,
        JumpReverse,
        VolumeUp,
        VolumeDown,
        GetVolume,
        GetMuted,
        GetRepeat,
        GetDuration,
        GetPosition,
        GetState,
        GetPlayerStatus
    }
}
