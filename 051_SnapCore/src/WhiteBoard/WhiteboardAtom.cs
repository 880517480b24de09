/*
 * Atoms form a tree of drawable, hit-testable elements whose placement comes from bounds, scale
 * and rotation. UpdateTransform builds a local matrix from these: scale, then rotation about the
 * atom's top-left, then translation to the bounds origin. A screen transform chains each parent's
 * local matrix with the atom's own. Drawing pushes each local matrix onto the canvas and recurses
 * in child order. Hit testing walks children from last to first. Transform changes notify children
 * and the parent through OnUpdateTransform, and PendLayout batches several changes into one
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using SkiaSharp;
using System.Runtime.CompilerServices;

namespace Snap.Core.WhiteBoard
{
	/// <summary>
	/// Quick overview of Atom rendering strategy:
	/// Atoms leverage the build-in GetTotalMatrix function to handle transformation and scaling. For this to happen,
	/// we're pushing each atom transformation onto the canvas at draw time based on its local matrix which is calculated from the
	/// atom bounds, scale and rotation
	/// </summary>
	public abstract class WhiteboardAtom : ISelectable, IEquatable<WhiteboardAtom>, IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// In radians. UpdateTransform snaps any rotation of smaller magnitude to zero, so 0.03 is
		/// stored as 0.
		/// </summary>
		public const float MinRotation = 0.05f;

		private bool _hitTestVisible = true;

		private SKRect _bounds;
		private SKMatrix _localMatrix;
		/// <summary>
		/// While set, UpdateTransform does nothing; PendLayout sets it, then clears it.
		/// </summary>
		private bool _pendUpdateTransform;
		private float _rotation;
		private SKPoint _scale;

		protected WhiteboardAtom(IWhiteboardEditor editor)
		{
			UniqueId = Guid.NewGuid();
			_localMatrix = SKMatrix.CreateIdentity();
			_bounds = new SKRect(0, 0, 0, 0);
			_scale = new SKPoint(1, 1);
			_rotation = 0;

			WhiteboardEditor = editor;
			Children = new List<WhiteboardAtom>();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The same size as _bounds but at the origin, because hit points are tested in the atom's
		/// own space.
		/// </summary>
		private SKRect _localBounds => new SKRect(0, 0, _bounds.Width, _bounds.Height);

		/// <summary>
		/// An external editing context that this atom can interface with.
		/// </summary>
		protected IWhiteboardEditor WhiteboardEditor { get; }

		public Guid UniqueId { get; }

		public bool HitTestVisible
		{
			get { return _hitTestVisible; }
			set
			{
				if (_hitTestVisible == value) return;
				_hitTestVisible = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(HitTestVisible)));
			}
		}

		private bool _hidden;
		public bool Hidden
		{
			get { return _hidden; }
			set
			{
				if (_hidden == value) return;
				_hidden = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Hidden)));
			}
		}

		private bool _selected;
		public bool Selected
		{
			get { return _selected; }
			set
			{
				if (_selected == value) return;
				_selected = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Selected)));
			}
		}

		private WhiteboardAtom _parent;
		public WhiteboardAtom Parent
		{
			get { return _parent; }
			private set
			{
				if (Equals(_parent, value)) return;
				_parent = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Parent)));
			}
		}

		public List<WhiteboardAtom> Children { get; }

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Setters called inside action only store their values; the single UpdateTransform
		/// afterwards rebuilds the matrix once.
		/// </summary>
		public void PendLayout(Action action)
		{
			_pendUpdateTransform = true;
			action();
			_pendUpdateTransform = false;
			UpdateTransform();
		}

		/// <summary>
		/// A hidden atom skips its whole subtree. Children draw after OnDraw in list order, so
		/// later children appear on top.
		/// </summary>
		public virtual void Draw(SKCanvas canvas, bool preview = false)
		{
			if (Hidden) return;
			PushLocalTransform(canvas);
			OnDraw(canvas, preview);
			foreach (var child in Children)
			{
				child.Draw(canvas, preview);
			}
			PopLocalTransform(canvas);
		}

		/// <summary>
		/// Takes a screen point and passes that same screen point to each child. Example: bounds
		/// (10,10,110,60), no parent, scale 1: screen (15,20) maps to local (5,10), inside 100×50.
		/// A hit-test-invisible atom hides all its children too.
		/// </summary>
		public virtual WhiteboardAtom HitTest(SKPoint screenPoint)
		{
			if (!HitTestVisible) return null;

			var localPt = MapScreenPointToAtomSpace(this, screenPoint);
			if (!_localBounds.Contains(localPt)) return null;

			for (var i = Children.Count - 1; i >= 0; i--)
			{
				var child = Children[i];
				var atom = child.HitTest(screenPoint);
				if (atom != null) return atom;
			}

			return this;
		}
		public void Input(InputType type, SKPoint localPt)
		{
			// Input types outside these four cases are ignored.
			switch (type)
			{
				case InputType.Pressed:
					OnInputPressed(localPt);
					break;
				case InputType.Moved:
					OnInputMoved(localPt);
					break;
				case InputType.Released:
					OnInputReleased(localPt);
					break;
				case InputType.Cancelled:
					OnInputCancelled();
					break;
			}
		}

		public void SetParent(WhiteboardAtom parent)
		{
			Parent = parent;
			OnSetParent(parent);
		}

		/// <summary>
		/// The child is appended and so drawn last. SetParent then rebuilds its transform.
		/// </summary>
		public virtual void AddChild(WhiteboardAtom child)
		{
			Children.Add(child);
			child.SetParent(this);
		}

		public virtual void RemoveChild(WhiteboardAtom child, bool invalidate = true)
		{
			// The removed child is disposed, so it cannot be added again for reuse.
			Children.Remove(child);
			child?.Dispose();
			if (invalidate)
			{
				WhiteboardEditor.Invalidate();
			}
		}

		public void ClearChildren()
		{
			// Iterates over a copy because RemoveChild changes Children. It passes false, so
			// clearing never invalidates the editor.
			foreach (var child in Children.ToList())
			{
				RemoveChild(child, false);
			}
		}

		/// <summary>
		/// Moving the child to the end of the list makes it draw last and be hit-tested first. If
		/// it is not a direct child, the search continues in every child, so a descendant at any
		/// depth is moved within its own parent.
		/// </summary>
		public void BringChildToTop(WhiteboardAtom targetChild)
		{
			if (Children.Contains(targetChild))
			{
				Children.Remove(targetChild);
				Children.Add(targetChild);
			}
			else
			{
				foreach (var child in Children)
				{
					child.BringChildToTop(targetChild);
				}
			}
		}

		/// <summary>
		/// Mirrors BringChildToTop, inserting at index 0 so the child draws first and is hit-tested
		/// last.
		/// </summary>
		public void SendChildToBottom(WhiteboardAtom targetChild)
		{
			if (Children.Contains(targetChild))
			{
				Children.Remove(targetChild);
				Children.Insert(0, targetChild);
			}
			else
			{
				foreach (var child in Children)
				{
					child.SendChildToBottom(targetChild);
				}
			}
		}

		public SKRect GetBounds()
		{
			return _bounds;
		}

		public SKRect GetLocalBounds()
		{
			return _localBounds;
		}

		public void SetBounds(SKRect rect)
		{
			// The rect is in parent space, and Left/Top become the translation of the local
			// matrix.
			_bounds = rect;
			UpdateTransform();
		}

		public void SetBounds(float x, float y, float w, float h)
		{
			// Width and height become right and bottom edges.
			SetBounds(new SKRect(x, y, x + w, y + h));
		}

		public SKPoint GetPosition()
		{
			return new SKPoint(_bounds.Left, _bounds.Top);
		}

		public void SetPosition(SKPoint point)
		{
			SetBounds(point.X, point.Y, _bounds.Width, _bounds.Height);
		}

		public void SetPosition(float x, float y)
		{
			SetPosition(new SKPoint(x, y));
		}

		public SKPoint GetScale()
		{
			return _scale;
		}

		public void SetScale(SKPoint scale)
		{
			_scale = scale;
			UpdateTransform();
		}

		public void SetScale(float xScale, float yScale)
		{
			SetScale(new SKPoint(xScale, yScale));
		}

		public void SetScale(float scale)
		{
			SetScale(scale, scale);
		}

		public float GetRotation()
		{
			return _rotation;
		}

		public void SetRotation(float radians)
		{
			_rotation = radians;
			UpdateTransform();
		}

		public SKSize GetSize()
		{
			return new SKSize(_bounds.Width, _bounds.Height);
		}

		public void SetSize(SKSize size)
		{
			SetBounds(_bounds.Left, _bounds.Top, size.Width, size.Height);
		}

		public void SetSize(float w, float h)
		{
			SetSize(new SKSize(w, h));
		}

		/// <summary>
		/// The parent's full transform comes first and the local matrix is pre-concatenated, so a
		/// point is mapped by its own atom and then by each ancestor. Example: parent at (100,0),
		/// child at (10,20), both unscaled: child point (0,0) maps to (110,20).
		/// </summary>
		public SKMatrix GetScreenTransform()
		{
			var finalMatrix = SKMatrix.CreateIdentity();
			if (Parent != null)
			{
				finalMatrix = finalMatrix.PreConcat(Parent.GetScreenTransform());
			}
			finalMatrix = finalMatrix.PreConcat(_localMatrix);
			return finalMatrix;
		}

		public SKMatrix GetLocalTransform()
		{
			return _localMatrix;
		}

		/// <summary>
		/// Decomposes the matrix into fields and then rebuilds from them, keeping the size of
		/// _bounds. Example: scale 2 rotated by a quarter turn gives ScaleX 0, SkewX -2, SkewY 2,
		/// ScaleY 0, which yields scale (2,2) and rotation atan2(2,0) = π/2. Skew beyond a scale
		/// and a rotation is lost, scales come back non-negative, and small rotations snap to zero.
		/// </summary>
		public void SetLocalTransform(SKMatrix newTransform)
		{
			_localMatrix = newTransform;
			_bounds = new SKRect(_localMatrix.TransX, _localMatrix.TransY,
				_localMatrix.TransX + _bounds.Width, _localMatrix.TransY + _bounds.Height);
			_scale.X = (float)Math.Sqrt(_localMatrix.ScaleX * _localMatrix.ScaleX + _localMatrix.SkewY * _localMatrix.SkewY);
			_scale.Y = (float)Math.Sqrt(_localMatrix.ScaleY * _localMatrix.ScaleY + _localMatrix.SkewX * _localMatrix.SkewX);
			_rotation = (float)Math.Atan2(-_localMatrix.SkewX, _localMatrix.ScaleX);
			UpdateTransform();
		}

		public SKMatrix GetInverseScreenTransform()
		{
			var screenTransform = GetScreenTransform();
			screenTransform.TryInvert(out var inverse);
			return inverse;
		}

		public static SKRect MapScreenRectToAtomSpace(WhiteboardAtom toSpaceAtom, SKRect srcRect)
		{
			if (toSpaceAtom == null) return srcRect;
			var inverse = toSpaceAtom.GetInverseScreenTransform();
			return inverse.MapRect(srcRect);
		}

		public static SKPoint MapScreenPointToAtomSpace(WhiteboardAtom toSpaceAtom, SKPoint point)
		{
			if (toSpaceAtom == null) return point;
			var inverse = toSpaceAtom.GetInverseScreenTransform();
			return inverse.MapPoint(point);
		}

		public static SKRect MapAtomRectToScreenSpace(WhiteboardAtom fromSpaceAtom, SKRect srcRect)
		{
			if (fromSpaceAtom == null) return srcRect;
			return fromSpaceAtom.GetScreenTransform().MapRect(srcRect);
		}

		public static SKPoint MapAtomPointToScreenSpace(WhiteboardAtom fromSpaceAtom, SKPoint point)
		{
			if (fromSpaceAtom == null) return point;
			return fromSpaceAtom.GetScreenTransform().MapPoint(point);
		}

		/// <summary>
		/// The mapping goes through screen space; a null atom on either side means screen space.
		/// Rotated rects come back as their axis-aligned bounds.
		/// </summary>
		public static SKRect MapRect(WhiteboardAtom fromAtom, WhiteboardAtom toAtom, SKRect srcRect)
		{
			var inScreenBounds = MapAtomRectToScreenSpace(fromAtom, srcRect);
			return MapScreenRectToAtomSpace(toAtom, inScreenBounds);
		}

		public static SKPoint MapPoint(WhiteboardAtom fromAtom, WhiteboardAtom toAtom, SKPoint srcPt)
		{
			var inScreenBounds = MapAtomPointToScreenSpace(fromAtom, srcPt);
			return MapScreenPointToAtomSpace(toAtom, inScreenBounds);
		}

		#region Equals

		/// <summary>
		/// Every atom gets a new Guid, so atoms are equal only when they are the same instance.
		/// </summary>
		public bool Equals(WhiteboardAtom other)
		{
			if (other == null) return false;
			return UniqueId.Equals(other.UniqueId);
		}

		public override int GetHashCode()
		{
			return UniqueId.GetHashCode();
		}

		#endregion

		protected virtual void Dispose(bool disposing)
		{
			// Children are disposed recursively, then the list is emptied.
			foreach (var child in Children)
			{
				child?.Dispose(disposing);
			}
			Children.Clear();
		}

		protected virtual void OnDraw(SKCanvas canvas, bool preview = false)
		{
			// Do nothing
		}

		protected virtual void OnUpdateTransform(TransformTarget target)
		{
			// If this atom's transform is updated then so is the transform of the atom's children
			if (target == TransformTarget.Child) return;
			foreach (var child in Children)
			{
				child.OnUpdateTransform(TransformTarget.Parent);
			}
		}

		protected virtual void OnSetParent(WhiteboardAtom parent)
		{
			// Only update the transform once we have a valid parent
			if (parent != null)
			{
				UpdateTransform();
				foreach (var child in Children)
				{
					child.OnSetParent(this);
				}
			}
		}

		protected virtual void OnInputPressed(SKPoint localPt)
		{

		}

		protected virtual void OnInputMoved(SKPoint localPt)
		{

		}

		protected virtual void OnInputReleased(SKPoint localPt)
		{

		}

		protected virtual void OnInputCancelled()
		{

		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}

		/// <summary>
		/// Resets the transformation matrix, forgetting all rotation, translation and scale.
		/// </summary>
		protected void ResetTransform()
		{
			// Only the matrix is reset. Bounds, scale and rotation stay as they are, so the next
			// UpdateTransform restores the earlier placement.
			_localMatrix = SKMatrix.CreateIdentity();
		}

		private void PushLocalTransform(SKCanvas canvas)
		{
			// Save pairs with the Restore in PopLocalTransform. PreConcat applies the local matrix
			// before the parent transforms already on the canvas.
			canvas.Save();
			var totalMatrix = canvas.TotalMatrix;
			totalMatrix = totalMatrix.PreConcat(_localMatrix);
			canvas.SetMatrix(totalMatrix);
		}

		private void PopLocalTransform(SKCanvas canvas)
		{
			canvas.Restore();
		}

		private void UpdateTransform()
		{
			if (_pendUpdateTransform) return;
			// PostConcat applies each step after the previous one. Example: scale (2,2), no
			// rotation, bounds at (10,5): local (3,4) becomes (6,8), then (16,13).
			_localMatrix = SKMatrix.CreateIdentity();
			var scaleMatrix = SKMatrix.CreateScale(_scale.X, _scale.Y);

			_localMatrix = _localMatrix.PostConcat(scaleMatrix);

			if (Math.Abs(_rotation) < MinRotation)
			{
				_rotation = 0;
			}

			var rotateMatrix = SKMatrix.CreateRotation(_rotation);

			_localMatrix = _localMatrix.PostConcat(rotateMatrix);

			var translationMatrix = SKMatrix.CreateTranslation(_bounds.Left, _bounds.Top);

			_localMatrix = _localMatrix.PostConcat(translationMatrix);

			// Notifies the whole subtree first, then the parent.
			OnUpdateTransform(TransformTarget.Self);
			Parent?.OnUpdateTransform(TransformTarget.Child);
		}
	}
}
