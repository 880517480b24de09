using System;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.DataModel;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Contains an image for view in a whiteboard.
    /// </summary>
    /// <remarks>
    /// WhiteboardImage instances can only be saved to their parent whiteboard using the provided Save() and Remove() methods.
    /// </remarks>
    public class WhiteboardImage : IPersistable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the ID (primary key) for this WhiteboardImage instance.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; private set; }

        /// <summary>
        /// Gets the unique ID for this WhiteboardImage instance.
        /// </summary>
        /// <remarks>
        /// This is a unique temporary ID used during a whiteboard save as the regular Ids can change during a save operation.
        /// </remarks>
        [Indexed(Unique = true), NotNull]
        public Guid UniqueId { get; private set; }

        /// <summary>
        /// Gets or sets the horizontal scaling factor for display of this image in this whiteboard.
        /// </summary>
        public float ScaleX { get; set; }

        /// <summary>
        /// Gets or sets the vertical scaling factor for display of this image in this whiteboard.
        /// </summary>
        public float ScaleY { get; set; }

        /// <summary>
        /// Gets or sets the horizontal position for display of this image in this whiteboard.
        /// </summary>
        public float PositionX { get; set; }

        /// <summary>
        /// Gets or sets the vertical position for display of this image in this whiteboard.
        /// </summary>
        public float PositionY { get; set; }

        /// <summary>
        /// Gets or sets the rotation angle in degrees for display of this image in this whiteboard.
        /// </summary>
        public float Rotation { get; set; }

        /// <summary>
        /// Gets the ID (foreign key) of the PageSetImage in its parent page set.
        /// </summary>
        [Indexed]
        public int PageSetImageId { get; private set; }

        /// <summary>
        /// Gets the ID (foreign key) of the Whiteboard in its parent session database.
        /// </summary>
        [ForeignKey(typeof (Whiteboard))]
        public int WhiteboardId { get; private set; }

        /// <summary>
        /// Gets the parent whiteboard containing this whiteboard image.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.None)]
        public Whiteboard Whiteboard { get; private set; }

        /// <summary>
        /// Saves this WhiteboardImage instance to its parent whiteboard.
        /// </summary>
        /// <remarks>
        /// The WhiteboardImage instance will be immutably associated with the whiteboard in which it was originally created,
        /// and it may only be saved to that parent whiteboard.
        /// </remarks>
        public bool Save(bool bSaveChildren = true)
        {
            return Whiteboard?.PerformSaveTransaction(() => DoSave(bSaveChildren)) ?? false;
        }

        /// <summary>
        /// Removes this whiteboard image from its parent whiteboard.
        /// </summary>
        public bool Remove()
        {
            return Id == 0 || Whiteboard?.PerformSaveTransaction(DoRemove) == true;
        }

        /// <summary>
        /// When the whiteboard has no Id yet, only the whiteboard's own save result is returned and
        /// none of the steps below run for this image.
        /// </summary>
        private bool DoSave(bool bSaveChildren = true)
        {
            /* Make sure the parent whiteboard is saved and linked (if not already) so that it has a valid Id. */
            if (Whiteboard.Id == 0) return Whiteboard.Save();
            // Copied on every save so the foreign key column is written with the parent's current
            // Id.
            WhiteboardId = Whiteboard.Id;

            // This also runs after the Image getter has loaded the image from the page set, so
            // every save passes the loaded image to SaveImage.
            if (_image != null)
            {
                var pageSetImage = Whiteboard.PageSet.SaveImage(_image);
                // A failed image save stops here, before the row is inserted or updated.
                if (pageSetImage == null) return false;
                // The page set's returned image replaces the local one, so PageSetImageId and
                // Image refer to the same stored image.
                _image = pageSetImage;
                PageSetImageId = pageSetImage.Id;
            }

            // Id 0 means the row was never inserted. SQLite.Net assigns the AutoIncrement key to
            // Id on insert.
            if (Id == 0)
            {
                // Execute hands back the lambda's result, so true here means zero rows were
                // written, which counts as failure.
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
            // The row is deleted first. Zero deleted rows stop removal before the page set image
            // is touched.
            if (Id != 0 && Whiteboard.PageSet.Execute(db => db.Delete(this) == 0))
                return false;

            // The row is gone, so Id returns to 0 whatever the image removal below returns.
            Id = 0;
            // Reading Image may load it from the page set when it is not cached.
            if (PageSetImageId != 0 && !Whiteboard.PageSet.RemoveImage(Image))
                return false;

            PageSetImageId = 0;
            WhiteboardId = 0;

            return true;
        }

        /// <summary>
        /// Creates a new instance of the WhiteboardImage class.
        /// </summary>
        public WhiteboardImage()
        {
        }

        /// <summary>
        /// Gets or sets the image associated with this whiteboard image instance.
        /// </summary>
        [Ignore]
        public IBritezaImage Image
        {
            // Loaded on first read from PageSetImageId and cached. This needs Whiteboard to be
            // set.
            get { return _image ?? (_image = Whiteboard.PageSet?.GetImage(PageSetImageId, 0)); }
            set
            {
                // Assigning the same instance changes nothing. A different image clears
                // PageSetImageId, so the next save stores it in the page set and links the new Id.
                if (Equals(_image, value)) return;
                PageSetImageId = 0;
                _image = value;
            }
        }

        /// <summary>
        /// Creates a new WhiteboardImage.
        /// </summary>
        /// <param name="image">The image to create the whiteboard image from.</param>
        public static WhiteboardImage Factory(IBritezaImage image)
        {
            // Factory is the only place shown that gives UniqueId a fresh value. The parameterless
            // constructor leaves it unset.
            return new WhiteboardImage { UniqueId = Guid.NewGuid(), Image = image };
        }

        /// <summary>
        /// Copies the specified whiteboard image.
        /// </summary>
        /// <returns>The copied whiteboard image.</returns>
        public WhiteboardImage DeepCopy()
        {
            // Starts with a fresh UniqueId and no image. The image is set inside the copy below.
            var copy = Factory(null);
            if (copy == null) return null;

            CopyMonitor.PerformCopy(this, copy, context =>
            {
                context.Copy(nameof(ScaleX));
                context.Copy(nameof(ScaleY));
                context.Copy(nameof(PositionX));
                context.Copy(nameof(PositionY));
                context.Copy(nameof(Rotation));

                // The image is deep-copied, not shared. The key and parent fields are left out, so
                // the copy is unsaved and Save returns false until a whiteboard is attached.
                context.Set(nameof(Image), Image?.DeepCopy());
                context.DontCopy(nameof(Id));
                context.DontCopy(nameof(UniqueId));
                context.DontCopy(nameof(PageSetImageId));
                context.DontCopy(nameof(Whiteboard));
                context.DontCopy(nameof(WhiteboardId));
            });

            return copy;
        }

        /// <summary>
        /// Internal Use Only: Used to set the whiteboard when a whiteboard image is loaded from a database as part of a whiteboard.
        /// </summary>
        /// <param name="whiteboard">The whiteboard</param>
        public void __InternalSetWhiteboard(Whiteboard whiteboard)
        {
            // Whiteboard has a private setter, so this is the only way to attach a parent. Without
            // one, Save returns false and reading Image fails.
            Whiteboard = whiteboard;
        }

        #region Private Member Variable Declarations

        private IBritezaImage _image;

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
