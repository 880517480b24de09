using System;
using System.Linq.Expressions;
using System.Reflection;
using Snap.Core.Common;

namespace Snap.Core.DataModel.Impl
{
	/// <summary>
	/// This class uses Expression[T] types to make it easy to describe edit operations by simply giving it
	/// the desired value, and the name of the property to set
	/// </summary>
	public class PropertyEditOperation<TTarget> : IEditOperation where TTarget : IPersistable
	{
		private readonly PropertyInfo _propertyInfo;
		private readonly TTarget _target;
		/// <summary>
		/// Holds the value the next ExecuteAndInvert applies; each call swaps in the value it
		/// replaced.
		/// </summary>
		private object _value;

		/// <summary>
		/// The expression must select a property of TTarget, otherwise the first edit throws.
		/// </summary>
		public PropertyEditOperation(TTarget target, Expression<Func<TTarget, Object>> propertyExpression, object value,
			string descriptionKey)
		{
			_target = target;
			_propertyInfo = FindMemberExpression(propertyExpression).Member as PropertyInfo;
			DescriptionKey = descriptionKey;
			_value = value;
		}

		/// <summary>
		/// This is a convenience-constructor that makes it simple to
		/// edit and persist an otherwise immutable object without needing
		/// to define a class for the operation.
		/// </summary>
		public PropertyEditOperation(TTarget target, PropertyInfo propertyInfo, object value,
			string descriptionKey)
		{
			_target = target;
			_propertyInfo = propertyInfo;
			DescriptionKey = descriptionKey;
			_value = value;
		}

		public string DescriptionKey { get; }

		/// <summary>
		/// Updates value and swaps out old value.
		/// </summary>
		public void ExecuteAndInvert()
		{
			// Step 1: Save the current value (before we change it)
			object previousValue = _propertyInfo.GetValue(_target);

			// Step 2: Apply the new value to the target, this is the actual "edit"
			_propertyInfo.SetValue(_target, _value);

			// Step 2: Invert this edit operation so that we can use it for undo/redo
			_value = previousValue;
		}

		public void Persist()
		{
			// Step 3: Persist the change to the database
			TTarget target = _target;
			// The property is already set here; this only writes it to storage.
			target.Save();
		}

		public bool TryCombine(IEditOperation with, bool simulate = false)
		{
			// Combining multiple PropertyEditOperations is currently not supported
			return false;
		}

		private static MemberExpression FindMemberExpression<T>(Expression<Func<T, Object>> expression)
		{
			return SnapUtils.FindMemberExpression(expression.Body);
		}
	}
}
