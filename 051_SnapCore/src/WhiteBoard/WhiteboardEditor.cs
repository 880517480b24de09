/*
 * Holds a page set's whiteboards, the current whiteboard and its canvas, the tool settings and the
 * input capture, all as change-notifying properties. Atoms call back through IWhiteboardEditor to
 * read the doodle colour, width and tool, to request redraws, and to set capture or selection;
 * most of these calls forward to CurrentWhiteboardCanvas. Choosing a whiteboard builds a new
 * WhiteboardCanvas and resets the tools to their defaults. Construction and deletion keep the list
 * non-empty by adding a new saved whiteboard when none remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using SkiaSharp;

namespace Snap.Core.WhiteBoard
{
    /// <summary>
    ///     Coordinates drawing of a single whiteboard and captures touch events.
    /// </summary>
    public class WhiteboardEditor : IWhiteboardEditor, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Passed to each WhiteboardCanvas this class creates.
        /// </summary>
        private readonly string _buttonFontFamily;
        private readonly Action _onExit;
        private readonly PageSet _pageSet;
        private ISelectable _capture;
        private Whiteboard _currentWhiteboard;
        private WhiteboardCanvas _currentWhiteboardCanvas;
        /// <summary>
        /// The backing list; callers see it only through the read-only Whiteboards wrapper.
        /// </summary>
        private ObservableCollection<Whiteboard> _whiteboards;
        private WhiteboardTool _whiteboardTool;
        private Action<Guid> whiteboardSelected;
        private Action currentWhiteboardUpdated;
        private float doodleWidth;
        private DoodleTool doodleTool;
        private ImageTool imageTool;
        private SKColor doodleColor;

        public WhiteboardEditor(PageSet pageSet, string fontFamily, Action onExit)
        {
            _onExit = onExit;

            _pageSet = pageSet;
            _buttonFontFamily = fontFamily;
            _whiteboards = new ObservableCollection<Whiteboard>();
            // The wrapper reflects later adds and removes on _whiteboards.
            Whiteboards = new ReadOnlyObservableCollection<Whiteboard>(_whiteboards);

            foreach (var whiteboard in _pageSet.GetWhiteboards())
            {
                _whiteboards.Add(whiteboard);
            }

            // A page set with no whiteboards gets one new, saved whiteboard.
            if (!_whiteboards.Any())
            {
                AddNewWhiteboard();
            }

            _onExit = onExit;
        }

        public Action<Guid> WhiteboardSelected
        {
            get { return whiteboardSelected; }
            set
            {
                // Delegate equality compares target and method, so assigning the same handler
                // again raises nothing.
                if (Equals(whiteboardSelected, value)) return;
                whiteboardSelected = value;
                RaisePropertyChanged();
            }
        }

        public void Dispose()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public SKColor DefaultDoodleColor => PenColors.Black;

        public Whiteboard CurrentWhiteboard
        {
            get { return _currentWhiteboard; }
            private set
            {
                if (Equals(_currentWhiteboard, value)) return;

                if (_currentWhiteboard != null)
                {
                    if (_currentWhiteboard.Equals(value))
                    {
                        return;
                    }
                }
                
                // The canvas is replaced before _currentWhiteboard, so handlers of the
                // CurrentWhiteboardCanvas change still see the previous CurrentWhiteboard; null
                // clears the canvas.
                CurrentWhiteboardCanvas = value == null ? null : new WhiteboardCanvas(this, value, _buttonFontFamily);
                // SetField raises "CurrentWhiteboard" and the RaisePropertyChanged call below
                // raises it again, so subscribers get two notifications for each switch.
                SetField(ref _currentWhiteboard, value);
                if (value != null)
                {
                    // The defaults are applied on each switch to a whiteboard, but not when the
                    // value is cleared to null.
                    RestoreDefaultTool();
                }

                RaisePropertyChanged();
            }
        }

        public Action CurrentWhiteboardUpdated
        {
            get { return currentWhiteboardUpdated; }
            set
            {
                if (Equals(currentWhiteboardUpdated, value)) return;
                currentWhiteboardUpdated = value;
                RaisePropertyChanged();
            }
        }

        public WhiteboardCanvas CurrentWhiteboardCanvas
        {
            get { return _currentWhiteboardCanvas; }
            private set
            {
                if (Equals(_currentWhiteboardCanvas, value)) return;
                SetField(ref _currentWhiteboardCanvas, value);
                RaisePropertyChanged();
            }
        }


        public ReadOnlyObservableCollection<Whiteboard> Whiteboards { get; }

        public ISelectable Capture
        {
            get { return _capture; }
            private set
            {
                if (Equals(_capture, value)) return;
                SetField(ref _capture, value);
                RaisePropertyChanged();
            }
        }
        
        public WhiteboardTool WhiteboardTool
        {
            get { return _whiteboardTool; }
            private set
            {
                if (_whiteboardTool == value) return;
                SetField(ref _whiteboardTool, value);
                RaisePropertyChanged();
            }
        }

        public void SetWhiteboardTool(WhiteboardTool whiteboardTool)
        {
            WhiteboardTool = whiteboardTool;
        }

        public float DoodleWidth
        {
            get { return doodleWidth; }
            private set
            {
                // Exact float comparison: any difference in width counts as a change.
                if (doodleWidth == value) return;
                doodleWidth = value;
                RaisePropertyChanged();
            }
        }

        public void SetDoodleWidth(float penWidth)
        {
            DoodleWidth = penWidth;
        }

        public DoodleTool DoodleTool
        {
            get { return doodleTool; }
            private set
            {
                if (doodleTool == value) return;
                doodleTool = value;
                RaisePropertyChanged();
            }
        }

        public void SetDoodleTool(DoodleTool doodleTool)
        {
            DoodleTool = doodleTool;
        }

        public ImageTool ImageTool
        {
            get { return imageTool; }
            private set
            {
                if (imageTool == value) return;
                imageTool = value;
                RaisePropertyChanged();
            }
        }
        
        public void SetImageTool(ImageTool imageTool)
        {
            ImageTool = imageTool;
        }

        public void ClearSelection()
        {
            // Needs a current whiteboard, because CurrentWhiteboardCanvas stays null until one is
            // set; the same holds for the other methods that call it without a null check.
            CurrentWhiteboardCanvas.SetSelection(null);
            Capture = null;
        }

        public void SetCapture(ISelectable selectable)
        {
            Capture = selectable;
        }

        public void AddImage(IBritezaImage image)
        {
            CurrentWhiteboardCanvas.AddImage(image);
        }

        public SKColor DoodleColor
        {
            get { return doodleColor; }
            private set
            {
                if (doodleColor == value) return;
                doodleColor = value;
                RaisePropertyChanged();
            }
        }

        public void SetDoodleColor(SKColor color)
        {
            DoodleColor = color;
        }

        public void ClearDoodles()
        {
            CurrentWhiteboardCanvas.ClearDoodles();
        }

        public void AddNewWhiteboard()
        {
            // The new whiteboard is saved before it is listed.
            var whiteboard = Whiteboard.Factory(_pageSet);
            whiteboard.Save();
            _whiteboards.Add(whiteboard);
        }

        public void Invalidate(Action postInvalidateAction = null)
        {
            // With no canvas the call does nothing and postInvalidateAction never runs, so
            // deferred work such as a doodle save is skipped.
            CurrentWhiteboardCanvas?.Invalidate(postInvalidateAction);
        }

        public void SetCurrentWhiteboard(Whiteboard whiteboard)
        {
            CurrentWhiteboard = whiteboard;
        }

        public void DeleteWhiteboard(Whiteboard whiteboard)
        {
            whiteboard.Remove();
            _whiteboards.Remove(whiteboard);
            // Deleting the last whiteboard replaces it with a new one.
            if (_whiteboards.Count == 0)
            {
                AddNewWhiteboard();
            }
        }

        public void EditImages()
        {
            CurrentWhiteboardCanvas.EditImages();
        }

        public IBritezaImage GetThumbnail(SKSizeI size, SnapshotImageFormat format)
        {
            return CurrentWhiteboardCanvas.GetSnapshot(format, size);
        }

        public void OnCurrentWhiteboardUpdated()
        {
            CurrentWhiteboardUpdated?.Invoke();
        }

        public void OnExit()
        {
            // onExit must be non-null.
            _onExit();
        }
        
        /// <summary>
        /// The defaults are the doodle tool with the pen, black, at medium width.
        /// </summary>
        public void RestoreDefaultTool()
        {
            WhiteboardTool = WhiteboardTool.Doodle;
            DoodleTool = DoodleTool.Pen;
            DoodleColor = DefaultDoodleColor;
            DoodleWidth = PenWidths.PenWidthMedium;
        }

        public IBritezaImage Snapshot(SnapshotImageFormat format)
        {
            return CurrentWhiteboardCanvas.GetSnapshot(format);
        }

        public void Select(ISelectable selectable)
        {
            // A selectable that is not a WhiteboardAtom becomes null, which clears the selection.
            CurrentWhiteboardCanvas.SetSelection(selectable as WhiteboardAtom);
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Compares with the default comparer, and on a change raises the caller's property
            // name.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            RaisePropertyChanged(propertyName);
        }

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
