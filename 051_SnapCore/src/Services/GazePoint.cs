/*
 * Single gaze sample of a timestamp, a validity flag and a 2D position; the position is kept as
 * given even when IsValid is false.
 */
namespace Snap.Core.Services
{
    public struct GazePoint
    {
        public GazePoint(ulong timeStamp, bool isValid, EyeGaze2dPoint position)
        {
            TimeStamp = timeStamp;
            IsValid = isValid;
            Position = position;
        }

        public ulong TimeStamp { get; }
        public bool IsValid { get; }
        public EyeGaze2dPoint Position { get; }
    }
}
