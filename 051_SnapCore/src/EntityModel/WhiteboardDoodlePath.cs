using System;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.DataModel;
using SkiaSharp;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Contains a path (vector image) for display in a whiteboard.
    /// </summary>
    /// <remarks>
    /// WhiteboardDoodlePath instances can only be saved to their parent whiteboard using the provided Save() and Remove() methods.
    /// </remarks>
    public class WhiteboardDoodlePath : IPersistable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the ID (primary key) for this WhiteboardDoodlePath instance.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; private set; }

        /// <summary>
        /// Gets or sets the horizontal scaling factor for display of this path in this whiteboard.
        /// </summary>
        public float ScaleX { get; set; }

        /// <summary>
        /// Gets or sets the vertical scaling factor for display of this path in this whiteboard.
        /// </summary>
        public float ScaleY { get; set; }

        /// <summary>
        /// Gets or sets the horizontal position for display of this path in this whiteboard.
        /// </summary>
        public float PositionX { get; set; }

        /// <summary>
        /// Gets or sets the vertical position for display of this path in this whiteboard.
        /// </summary>
        public float PositionY { get; set; }

        /// <summary>
        /// Gets or sets the rotation angle in degrees for display of this path in this whiteboard.
        /// </summary>
        public float Rotation { get; private set; }

        /// <summary>
        /// SKPath
        /// A reconstructible record of the points and strokes within the current path.
        /// </summary>
        public string SerializedPath
        {
            // With no cached text, this serializes from _path, so either the text or the path must
            // be present.
            get { return GetSerializedPath(); }
            private set
            {
                // The comparison is ordinal, and an unchanged string raises no notifications. Only
                // the text is stored. Parsing waits until Path is first read.
                if (string.Equals(_serializedPath, value, StringComparison.Ordinal)) return;
                SetSerializedPath(value);
                // Path and SerializedPath are two views of the same data, so both are announced.
                OnPropertyChanged(nameof(Path));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Serialized SnapPaint
        /// A reconstructible record of the display attributes of this path.
        /// </summary>
        public string SerializedPaint
        {
            // With no cached text, this serializes from _paint, so either the text or the paint
            // must be present.
            get { return GetSerializedPaint(); }
            private set
            {
                if (string.Equals(_serializedPaint, value, StringComparison.Ordinal)) return;
                SetSerializedPaint(value);
                // Paint and SerializedPaint are two views of the same data, so both are announced.
                OnPropertyChanged(nameof(Paint));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the ID (foreign key) of the Whiteboard in its parent session database.
        /// </summary>
        [ForeignKey(typeof(Whiteboard))]
        public int WhiteboardId { get; private set; }

        /// <summary>
        /// Gets the parent whiteboard containing this whiteboard path.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.None)]
        public Whiteboard Whiteboard { get; private set; }

        /// <summary>
        /// Saves this WhiteboardDoodlePath instance to its parent whiteboard.
        /// </summary>
        /// <remarks>
        /// The WhiteboardDoodlePath instance will be immutably associated with the whiteboard in which it was originally created,
        /// and it may only be saved to that parent whiteboard.
        /// </remarks>
        public bool Save(bool bSaveChildren = true)
        {
            // Without a parent whiteboard the result is false. Otherwise the save runs inside the
            // whiteboard's save transaction.
            return Whiteboard?.PerformSaveTransaction(() => DoSave(bSaveChildren)) ?? false;
        }

        /// <summary>
        /// Removes this whiteboard path from its parent whiteboard.
        /// </summary>
        public bool Remove()
        {
            // A path that was never inserted (Id 0) counts as removed without touching the
            // database.
            return Id == 0 || Whiteboard?.PerformSaveTransaction(DoRemove) == true;
        }

        /// <summary>
        /// When the whiteboard has no Id yet, only the whiteboard's own save result is returned and
        /// nothing below runs for this path.
        /// </summary>
        private bool DoSave(bool bSaveChildren = true)
        {
            /* Make sure the parent whiteboard is saved and linked (if not already) so that it has a valid Id. */
            if (Whiteboard.Id == 0) return Whiteboard.Save();
            WhiteboardId = Whiteboard.Id;

            if (Id == 0)
            {
                // Execute hands back the lambda's result, so true means zero rows were written,
                // which counts as failure.
                if (Whiteboard.PageSet.Execute(db => db.Insert(this) == 0))
                    return false;
            }
            else
            {
                if (Whiteboard.PageSet.Execute(db => db.Update(this) == 0))
                    return false;
            }

            return true;
        }

        private bool DoRemove()
        {
            if (Id != 0 && Whiteboard.PageSet.Execute(db => db.Delete(this) == 0))
                return false;

            // The row is deleted, so the object returns to the unsaved state and a later Save
            // inserts a new row.
            Id = 0;
            WhiteboardId = 0;

            return true;
        }

        /// <summary>
        /// Creates a new instance of the WhiteboardDoodlePath class.
        /// </summary>
        public WhiteboardDoodlePath()
        {
        }

        /// <summary>
        /// Gets or sets the paint (display attributes) associated with this whiteboard path instance.
        /// </summary>
        /// <value>The paint.</value>
        [Ignore]
        public SnapPaint Paint
        {
            get
            {
                // On first read the stored text is parsed, then dropped. From then on
                // SerializedPaint is rebuilt from the object, so the object is the single source.
                if (null == _paint && !String.IsNullOrEmpty(_serializedPaint))
                {
                    _paint = new SnapPaint(_serializedPaint);
                    _serializedPaint = null;
                }
                return _paint;
            }
            private set
            {
                if (Equals(_paint, value)) return;
                _paint = value;
                OnPropertyChanged(nameof(SerializedPaint));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the path associated with this whiteboard path instance.
        /// </summary>
        /// <value>The path.</value>
        [Ignore]
        public SKPath Path
        {
            get
            {
                // The SVG path text is parsed on first read, then dropped. From then on
                // SerializedPath is rebuilt from _path.
                if (null == _path && !String.IsNullOrEmpty(_serializedPath))
                {
                    _path = SKPath.ParseSvgPathData(_serializedPath);
                    _serializedPath = null;
                }
                return _path;
            }
            private set
            {
                if (Equals(_path, value)) return;
                _path = value;
                OnPropertyChanged(nameof(SerializedPath));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Creates a new WhiteboardDoodlePath.
        /// </summary>
        /// <param name="path">The path to create the whiteboard path from.</param>
        /// <param name="paint">The paint used to display the path.</param>
        public static WhiteboardDoodlePath Factory(SKPath path, SnapPaint paint)
        {
            // Both arguments must be non-null for SerializedPath and SerializedPaint to be read
            // before any text is set.
            return new WhiteboardDoodlePath { Path = path, Paint = paint };
        }

        /// <summary>
        /// Copies the specified whiteboard path.
        /// </summary>
        /// <returns>The copied whiteboard path.</returns>
        public WhiteboardDoodlePath DeepCopy()
        {
            // Factory receives this object's SKPath and SnapPaint instances themselves, not
            // copies.
            var copy = Factory(Path, Paint);
            if (copy == null) return null;

            CopyMonitor.PerformCopy(this, copy, context =>
            {
                context.Copy(nameof(ScaleX));
                context.Copy(nameof(ScaleY));
                context.Copy(nameof(PositionX));
                context.Copy(nameof(PositionY));
                context.Copy(nameof(Rotation));
                // The text forms are copied into the copy's caches. Path and Paint are excluded
                // because Factory already set them.
                context.Copy(nameof(SerializedPath));
                context.Copy(nameof(SerializedPaint));
                context.DontCopy(nameof(Id));
                context.DontCopy(nameof(Whiteboard));
                context.DontCopy(nameof(WhiteboardId));
                context.DontCopy(nameof(Path));
                context.DontCopy(nameof(Paint));
            });

            return copy;
        }

        /// <summary>
        /// Internal Use Only: Used to set the whiteboard when a whiteboard path is loaded from a database as part of a whiteboard.
        /// </summary>
        /// <param name="whiteboard">The whiteboard</param>
        public void __InternalSetWhiteboard(Whiteboard whiteboard)
        {
            Whiteboard = whiteboard;
        }

        #region Method Implementations

        #region Implements GetSerializedPaint, SetSerializedPaint

        private string GetSerializedPaint()
        {
            // Serialized once and cached until the Paint getter parses and clears the text.
            if (null == _serializedPaint)
                _serializedPaint = _paint.Serialize();

            return _serializedPaint;
        }

        private void SetSerializedPaint(string serializedPaint)
        {
            _serializedPaint = serializedPaint;
        }

        #endregion

        #region Implements GetSerializedPath, SetSerializedPath

        private string GetSerializedPath()
        {
            // ToSvgPathData writes the SVG path text that SKPath.ParseSvgPathData reads back in
            // the Path getter.
            if (null == _serializedPath)
                _serializedPath = _path.ToSvgPathData();

            return _serializedPath;
        }

        private void SetSerializedPath(string serializedPath)
        {
            _serializedPath = serializedPath;
        }

        #endregion

        #endregion

        #region Private Member Variable Declarations

        private SnapPaint _paint;
        private SKPath _path;

        private string _serializedPaint;
        private string _serializedPath;

        #endregion

        #region Implements INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
