/*
 * Per-eye snapshot of a valid flag, a three-dimensional position and an enabled flag, left eye
 * first.
 */
namespace Snap.Core.Services
{
    public struct EyePosition
    {
        /// <summary>
        /// Valid and enabled are separate flags, and the position is stored as passed even when its
        /// valid flag is false, so a reader has to check the flag first.
        /// </summary>
        public EyePosition(bool leftEyeValid, EyeGaze3dPoint leftEyePosition, bool leftEyeEnabled, bool rightEyeValid,
            EyeGaze3dPoint rightEyePosition, bool rightEyeEnabled)
        {
            LeftEyeValid = leftEyeValid;
            LeftEyePosition = leftEyePosition;
            LeftEyeEnabled = leftEyeEnabled;
            RightEyeValid = rightEyeValid;
            RightEyePosition = rightEyePosition;
            RightEyeEnabled = rightEyeEnabled;
        }

        public bool LeftEyeValid { get; }
        public EyeGaze3dPoint LeftEyePosition { get; }
        public bool LeftEyeEnabled { get; }

        public bool RightEyeValid { get; }
        public EyeGaze3dPoint RightEyePosition { get; }
        public bool RightEyeEnabled { get; }
    }
}
