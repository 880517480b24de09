/*
 * Declares the whiteboard editing surface: a collection of whiteboards with one current board and
 * canvas, tool state for doodles and images, selection and capture of ISelectable items, and
 * snapshot and thumbnail output. Tool, colour and width properties are get-only, so through this
 * interface they change only via their matching Set methods. Redraws are requested through
 * Invalidate, which takes an optional action, and the InvalidateEventHandler delegate carries an
 * action of the same shape.
 */
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using System;
using System.Collections.ObjectModel;

namespace Snap.Core.WhiteBoard
{
    public delegate void InvalidateEventHandler(Action postInvalidateAction);

    public enum SnapshotImageFormat
    {
        /// <summary>
        /// Bmp is the first member, so it is the default SnapshotImageFormat.
        /// </summary>
        Bmp,
        Jpeg,
        Png,
    }

    public interface IWhiteboardEditor
    {
        Whiteboard CurrentWhiteboard { get; }

        WhiteboardCanvas CurrentWhiteboardCanvas { get; }

        ReadOnlyObservableCollection<Whiteboard> Whiteboards { get; }

        /// <summary>
        /// Unlike the other properties this one has a setter, so a caller assigns the update
        /// callback directly.
        /// </summary>
        Action CurrentWhiteboardUpdated { get; set; }

        ISelectable Capture { get; }

        WhiteboardTool WhiteboardTool { get; }

        DoodleTool DoodleTool { get; }

        SKColor DefaultDoodleColor { get; }

        SKColor DoodleColor { get; }

        float DoodleWidth { get; }

        ImageTool ImageTool { get; }

        void SetCurrentWhiteboard(Whiteboard whiteboard);

        void OnCurrentWhiteboardUpdated();

        void AddNewWhiteboard();

        void DeleteWhiteboard(Whiteboard whiteboard);

        void AddImage(IBritezaImage image);

        void EditImages();

        void ClearDoodles();

        IBritezaImage Snapshot(SnapshotImageFormat format);

        IBritezaImage GetThumbnail(SKSizeI size, SnapshotImageFormat format);

        void ClearSelection();

        void Select(ISelectable selectable);

        void SetCapture(ISelectable selectable);

        void SetWhiteboardTool(WhiteboardTool whiteboardTool);

        void SetDoodleTool(DoodleTool doodleTool);

        void SetDoodleColor(SKColor color);

        void SetDoodleWidth(float penWidths);

        void SetImageTool(ImageTool imageTool);

        void RestoreDefaultTool();
        
        void Invalidate(Action postInvalidateAction = null);

        void OnExit();
    }
}
