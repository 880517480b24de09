using System;

namespace PelteMex.Atom
{
    public partial class MainWindow
    {
        private int _drawingSuspendCount;

        /// <summary>
        /// Suspends drawing until the result is disposed, which resumes it with the flag given
        /// here (see ResumeDrawing). Suspensions nest.
        /// </summary>
        public IDisposable DoSuspendDrawing(bool invalidateOnResume)
        {
            _drawingSuspendCount++;
            return new DrawingSuspension(this, invalidateOnResume);
        }

        /// <summary>
        /// True while a suspension is open; the window is not drawn then.
        /// </summary>
        public bool IsDrawingSuspended() => _drawingSuspendCount > 0;

        /// <summary>
        /// Undoes one suspension. When the last one is undone and invalidate is set, the whole
        /// window is marked for redrawing.
        /// </summary>
        public void ResumeDrawing(bool invalidate)
        {
            if (_drawingSuspendCount == 0)
                return;

            _drawingSuspendCount--;
            if (_drawingSuspendCount == 0 && invalidate)
                Invalidate();
        }

        /// <summary>
        /// Resumes drawing on the first Dispose only.
        /// </summary>
        private sealed class DrawingSuspension : IDisposable
        {
            private MainWindow _mainWindow;
            private readonly bool _invalidateOnResume;

            public DrawingSuspension(MainWindow mainWindow, bool invalidateOnResume)
            {
                _mainWindow = mainWindow;
                _invalidateOnResume = invalidateOnResume;
            }

            public void Dispose()
            {
                _mainWindow?.ResumeDrawing(_invalidateOnResume);
                _mainWindow = null;
            }
        }
    }
}
