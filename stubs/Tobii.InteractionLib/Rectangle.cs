// Stand-in for the Tobii interaction library (device SDK): an interactor's screen rectangle.
namespace Tobii.InteractionLib
{
    /// <summary>
    /// A rectangle in screen coordinates.
    /// </summary>
    public struct Rectangle
    {
        public Rectangle(float x, float y, float w, float h)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }

        public float x;
        public float y;
        public float w;
        public float h;
    }
}
