// Stand-in for the secondary display library: the name and pixel size of a secondary display.
namespace Briteza.SecondaryDisplay
{
    public class DisplayInfo
    {
        public DisplayInfo(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        public string Name { get; }

        public int Width { get; }

        public int Height { get; }
    }
}
