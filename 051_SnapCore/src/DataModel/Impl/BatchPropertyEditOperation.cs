using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Snap.Core.Common;

namespace Snap.Core.DataModel.Impl
{
	/// <summary>
	/// This class uses Expression[T] types to make it easy to describe edit operations by simply giving it
	/// the desired value, and the name of the property to set
	/// </summary>
	public class BatchPropertyEditOperation<TTarget, TValue> : IEditOperation where TTarget : IPersistable
	{
		/// <summary>
		/// Must name a property; a field or method expression leaves this null, and the first edit
		/// then throws.
		/// </summary>
		private readonly PropertyInfo _propertyInfo;
		private readonly Dictionary<TTarget, TValue> _targetsAndValues;

		public BatchPropertyEditOperation(Dictionary<TTarget, TValue> targetsAndValues,
			Expression<Func<TTarget, TValue>> propertyExpression, string descriptionKey)
		{
			_targetsAndValues = targetsAndValues;
			_propertyInfo = FindMemberExpression(propertyExpression).Member as PropertyInfo;
			DescriptionKey = descriptionKey;
		}

		public string DescriptionKey { get; }

		/// <summary>
		/// Updates values and swaps out old values
		/// </summary>
		public virtual void ExecuteAndInvert()
		{
			// ToList snapshots the pairs because the loop writes each previous value back into the
			// same dictionary.
			foreach (KeyValuePair<TTarget, TValue> targetAndValue in _targetsAndValues.ToList())
			{
				TTarget target = targetAndValue.Key;
				// Step 1: Save the current value (before we change it)
				TValue previousValue = (TValue)_propertyInfo.GetValue(target);

				// Step 2: Apply the new value to the target, this is the actual "edit"
				_propertyInfo.SetValue(target, targetAndValue.Value);

				// Step 2: Invert this edit operation so that we can use it for undo/redo
				_targetsAndValues[target] = previousValue;
			}
		}

		public void Persist()
		{
			// Step 3: Persist the change to the database
			foreach (TTarget target in _targetsAndValues.Keys)
			{
				target.Save();
			}
		}

		public bool TryCombine(IEditOperation with, bool simulate = false)
		{
			// Combining multiple BatchPropertyEditOperations is currently not supported
			return false;
		}

		private static MemberExpression FindMemberExpression<T>(Expression<Func<T, TValue>> expression)
		{
			return SnapUtils.FindMemberExpression(expression.Body);
		}
	}
}
