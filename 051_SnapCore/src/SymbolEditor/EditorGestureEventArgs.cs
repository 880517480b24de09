/*
 * Carries the position, scale, rotation and translation of one gesture to the editor tools. The
 * constructor normalises rotation so that Rotation is in degrees whichever unit the caller passes.
 */
using System;
using SkiaSharp;

namespace Snap.Core.SymbolEditor
{
    /// <summary>
    /// Important information about a gesture event.
    /// </summary>
    public class EditorGestureEventArgs
    {
        public enum RotationUnit
        {
            Degrees,
            Radians
        }

        public EditorGestureEventArgs(int x, int y, float scale = 1, float rotation = 0, RotationUnit rotationUnit = RotationUnit.Degrees, SKPoint translation = new SKPoint())
        {
            X = x;
            Y = y;
            Scale = scale;
            switch (rotationUnit)
            {
                case RotationUnit.Degrees:
                    Rotation = rotation;
                    break;

                case RotationUnit.Radians:
                    // Converts radians to degrees by multiplying by 180/π, so π/2 is stored as 90.
                    Rotation = (float)(rotation*(180/Math.PI));
                    break;

                default:
                    Rotation = Rotation;
                    break;
            }

            Translation = translation;
            
        }

        /// <summary>
        /// X axis for the gesture event.
        /// </summary>
        public int X { get; }

        /// <summary>
        /// Y axis for the gesture event.
        /// </summary>
        public int Y { get; }

        public float Scale{ get; }
        public float Rotation { get; }

        public SKPoint Translation { get; }

    }
}
