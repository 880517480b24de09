using System;
using System.ComponentModel;
using Snap.Core.Common;
using Snap.Core.SymbolEditor.Models.Elements;
using Snap.Core.SymbolEditor.Models.Layers;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Elements
{
    /// <summary>
    ///     Represents an image element that is stored in a layer.
    /// </summary>
    public abstract class Element : INotifyPropertyChanged, IEquatable<Element>
    {
        /// <summary>
        /// Transform snaps rotations smaller than this, in radians, to exactly zero.
        /// </summary>
        private static readonly float _minRotation = 0.005f;
        /// <summary>
        /// Rotation changes smaller than this, in radians, are ignored by the setter.
        /// </summary>
        private static readonly float _tolerance = 0.001f;
        private Layer _layer;
        private SKPoint _position;
        private double _rotation;
        private SKPoint _scale;
        private SKSize _size;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Element" /> class.
        /// </summary>
        protected Element()
        {
            UniqueId = Guid.NewGuid();

            _position = new SKPoint(0, 0);
            _size = new SKSize(0, 0);
            _scale = new SKPoint(1f, 1f);
            _rotation = 0.0;
        }

        /// <summary>
        ///     Get the unique identifier for this element.
        /// </summary>
        public Guid UniqueId { get; }

        /// <summary>
        ///     Gets or sets the layer that this element is a member of.
        /// </summary>
        public Layer Layer
        {
            get => _layer;
            set
            {
                // Transform does not depend on Layer, so before and after geometry match.
                // Listeners get the element's current area as the dirty rect.
                if (value == _layer)
                    return;

                var prevSize = Size;
                var prevTransform = Transform;

                _layer = value;

                OnPropertyChanged(nameof(Layer));

                ElementUpdated?.Invoke(this, prevSize, Size, prevTransform, Transform);
            }
        }

        /// <summary>
        ///     Gets or sets the position in space this element is at.
        /// </summary>
        public SKPoint Position
        {
            get => _position;
            set
            {
                // Unchanged values return early, so no events fire.
                if (value == _position)
                    return;

                var prevSize = Size;
                var prevTransform = Transform;

                _position = value;

                OnPropertyChanged(nameof(Position));
                OnPropertyChanged(nameof(Bounds));
                OnPropertyChanged(nameof(Transform));

                ElementUpdated?.Invoke(this, prevSize, Size, prevTransform, Transform);
            }
        }

        /// <summary>
        ///     Gets or sets the bounding size of this element.
        /// </summary>
        public SKSize Size
        {
            get => _size;
            set
            {
                if (value == _size)
                    return;

                var prevSize = Size;
                var prevTransform = Transform;

                _size = value;

                OnPropertyChanged(nameof(Size));
                OnPropertyChanged(nameof(Bounds));
                OnPropertyChanged(nameof(LocalBounds));
                OnPropertyChanged(nameof(Transform));

                ElementUpdated?.Invoke(this, prevSize, Size, prevTransform, Transform);
            }
        }

        /// <summary>
        ///     Gets or sets the scale of this element.
        /// </summary>
        public SKPoint Scale
        {
            get => _scale;
            set
            {
                if (value == _scale)
                    return;

                var prevSize = Size;
                var prevTransform = Transform;

                _scale = value;

                OnPropertyChanged(nameof(Scale));
                OnPropertyChanged(nameof(Transform));

                ElementUpdated?.Invoke(this, prevSize, Size, prevTransform, Transform);
            }
        }

        /// <summary>
        ///     Gets or sets the rotation of this element.
        /// </summary>
        public double Rotation
        {
            get => _rotation;
            set
            {
                // The comparison uses the incoming value before normalization. The stored value is
                // reduced modulo 2π and keeps its sign: 7.0 becomes about 0.717 and -7.0 about
                // -0.717.
                if (Math.Abs(value - _rotation) < _tolerance)
                    return;

                var prevSize = Size;
                var prevTransform = Transform;

                _rotation = value % (2 * Math.PI);

                OnPropertyChanged(nameof(Rotation));
                OnPropertyChanged(nameof(Transform));

                ElementUpdated?.Invoke(this, prevSize, Size, prevTransform, Transform);
            }
        }

        /// <summary>
        ///     Gets the bounds of this element in parent space.
        /// </summary>
        public SKRect Bounds
        {
            // This is the unrotated, unscaled rect. Setting it raises two updates: Position, then
            // Size.
            get => new SKRect(Position.X, Position.Y, Position.X + Size.Width, Position.Y + Size.Height);
            set
            {
                Position = new SKPoint(value.Left, value.Top);
                Size = new SKSize(value.Width, value.Height);
            }
        }

        /// <summary>
        ///     Gets the bounds of this element in local space.
        /// </summary>
        public SKRect LocalBounds => new SKRect(0, 0, Bounds.Width, Bounds.Height);

        /// <summary>
        ///     Gets the transform used to move this element from layer space to local space.
        ///     To get from local space back to layer space you will use the inverse of this transform.
        /// </summary>
        public SKMatrix Transform
        {
            // The matrix maps local coordinates into layer space. Draw applies it directly and
            // HitTest inverts it. The order is scale about the centre, rotate about the centre,
            // then translate. For size 100x50, scale 2 and position (10,20), local (0,0) maps to
            // (-40,-5).
            get
            {
                var matrix = SKMatrix.CreateIdentity();

                var anchorPoint = new SKPoint(_size.Width / 2, _size.Height / 2);
                var scale = SKMatrix.CreateScale(_scale.X, _scale.Y, anchorPoint.X, anchorPoint.Y);
                matrix = matrix.PostConcat(scale);

                if (Math.Abs(_rotation) < _minRotation)
                {
                    // The getter writes the snapped zero back into the field without raising any
                    // change events.
                    _rotation = 0d;
                }

                // SKMatrix.CreateRotation takes radians.
                var rotation = SKMatrix.CreateRotation((float) _rotation, anchorPoint.X, anchorPoint.Y);

                matrix = matrix.PostConcat(rotation );

                var translation = SKMatrix.CreateTranslation(_position.X, _position.Y);

                matrix = matrix.PostConcat(translation);

                return matrix;
            }
        }

        /// <summary>
        ///     Check to see if other is equal to this.
        /// </summary>
        /// <param name="other">Other object to be tested for equality.</param>
        /// <returns>True if objects are equal</returns>
        public bool Equals(Element other)
        {
            if (other == null)
                return false;

            // Identity is the UniqueId only. Collection lookups such as IndexOf and Remove go
            // through this.
            return UniqueId.Equals(other.UniqueId);
        }

        /// <summary>
        ///     Raised when a public property changes value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Raised when a element is updated in a meaningful way.
        /// </summary>
        public event ElementUpdatedHandler ElementUpdated;

        /// <summary>
        ///     Perform a hit test on this element.
        /// </summary>
        /// <param name="canvasPoint">Position of test in layer space.</param>
        /// <param name="includeTransparent"></param>
        /// <returns>True if hit</returns>
        public bool HitTest(SKPoint canvasPoint, bool includeTransparent)
        {
            var transform = Transform;
            transform = transform.Invert();

            // The layer point is mapped into local space. It must fall inside LocalBounds and,
            // unless includeTransparent is set, land on a non-transparent pixel.
            var ellipsePoint = transform.MapPoint(canvasPoint);

            return LocalBounds.Contains(ellipsePoint) && (includeTransparent || GetPixelAt(ellipsePoint).ToBritezaColor().A != 0);
        }

        /// <summary>
        /// Draw the element on the specified canvas
        /// </summary>
        /// <param name="canvas"></param>
        public void Draw(SKCanvas canvas)
        {
            PushLocalTransform(canvas);

            OnDraw(canvas);

            PopLocalTransform(canvas);
        }

        /// <summary>
        ///     Called when a public property has been changed.
        /// </summary>
        /// <param name="args">Event args</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
        }

        protected abstract void OnDraw(SKCanvas canvas);

        /// <summary>
        ///     Get the color at the specified local point.
        /// </summary>
        /// <param name="point">Local point to retrieve color for.</param>
        /// <returns>color.</returns>
        protected virtual SKColor GetPixelAt(SKPoint point)
        {
            return SKColors.Transparent;
        }

        private void PushLocalTransform(SKCanvas canvas)
        {
            canvas.Save();

            var matrix = canvas.TotalMatrix;
            // PreConcat applies the element transform before whatever matrix the canvas already
            // holds.
            matrix = matrix.PreConcat(Transform);

            canvas.SetMatrix(matrix);
        }

        private static void PopLocalTransform(SKCanvas canvas)
        {
            canvas.Restore();
        }

        private void OnPropertyChanged(string propertyName)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            // The virtual hook runs before PropertyChanged subscribers, so ImageElement
            // re-rasterizes before observers react.
            OnPropertyChanged(args);
            PropertyChanged?.Invoke(this, args);
        }
    }
}
