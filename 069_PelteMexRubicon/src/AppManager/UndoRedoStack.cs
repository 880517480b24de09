using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The undo history of one page: the states after each edit, oldest first, and the one the
    /// page is in now. Back and Forward restore the state before or after it.
    /// </summary>
    public class UndoRedoStack
    {
        private readonly List<UndoFrame> _frames = new List<UndoFrame>();
        private int _current = -1;

        /// <summary>
        /// Raised before and after Back or Forward restores a state.
        /// </summary>
        public event Action PreNavigate;
        public event Action PostNavigate;

        /// <summary>
        /// Raised whenever the states or the current one change.
        /// </summary>
        public event Action StackChanged;

        public int Size => _frames.Count;

        /// <summary>
        /// Adds the state after the current one; the states undone before are dropped.
        /// </summary>
        public void Add(UndoFrame frame)
        {
            _frames.RemoveRange(_current + 1, _frames.Count - _current - 1);
            _frames.Add(frame);
            _current = _frames.Count - 1;
            StackChanged?.Invoke();
        }

        /// <summary>
        /// Replaces the current state, so edits since it undo as one step. With no state yet the
        /// frame is added.
        /// </summary>
        public void UpdateCurrentItem(UndoFrame frame)
        {
            if (_current < 0)
            {
                Add(frame);
                return;
            }

            _frames[_current] = frame;
            StackChanged?.Invoke();
        }

        /// <summary>
        /// Restores the state before the current one; false when there is none.
        /// </summary>
        public bool Back()
        {
            return Navigate(_current - 1);
        }

        /// <summary>
        /// Restores the state after the current one; false when there is none.
        /// </summary>
        public bool Forward()
        {
            return Navigate(_current + 1);
        }

        private bool Navigate(int index)
        {
            if (index < 0 || index >= _frames.Count)
                return false;

            PreNavigate?.Invoke();
            _current = index;
            _frames[index].Restore();
            PostNavigate?.Invoke();
            StackChanged?.Invoke();
            return true;
        }
    }
}
