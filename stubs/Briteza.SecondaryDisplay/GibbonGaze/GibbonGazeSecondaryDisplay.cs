// Stand-in for the I-110 (GibbonGaze) secondary display: no display is attached, so it is never
// powered, has no size and shows nothing; only the brightness it is given is kept.
using System.IO;

namespace Briteza.SecondaryDisplay.GibbonGaze
{
    public class GibbonGazeSecondaryDisplay
    {
        private float _brightness;

        public bool IsPowered() => false;

        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        public void PowerOn()
        {
        }

        public void PowerOff()
        {
        }

        public DisplayInfo GetDisplayInfo() => new DisplayInfo(null, 0, 0);

        public void Clear(float r, float g, float b)
        {
        }

        public float GetBrightness() => _brightness;

        public void SetBrightness(float brightness)
        {
            _brightness = brightness;
        }

        public void SetImage(Stream img, int x, int y, int w, int h)
        {
        }
    }
}
