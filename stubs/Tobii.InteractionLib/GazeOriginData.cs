// Stand-in for the Tobii interaction library (device SDK): one sample of which eyes were seen.
namespace Tobii.InteractionLib
{
    public struct GazeOriginData
    {
        public Validity leftValidity;
        public Validity rightValidity;
        public long timestamp_us;
    }
}
