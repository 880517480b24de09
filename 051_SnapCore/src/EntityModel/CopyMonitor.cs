using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Briteza.DataStructures;

namespace Snap.Core.EntityModel
{
	/// <summary>
	/// Copies properties from one object to another, only as far as the caller's action asks for
	/// each property.
	/// </summary>
	public class CopyMonitor
	{
		/// <summary>
		/// Reflection runs once per type; later copies of the same T reuse the dictionary.
		/// </summary>
		private static readonly ObjectCache<Type, IReadOnlyDictionary<string, PropertyInfo>> PropertyInfosCache = new ObjectCache<Type, IReadOnlyDictionary<string, PropertyInfo>>();

		public static void PerformCopy<T>(T source, T target, Action<ICopyContext<T>> copyAction) where T : class
		{
			// Uses the static T, not the runtime type, so properties declared only on a derived
			// type are never copied.
			var type = typeof(T);
			// If two writable properties share a name, ToDictionary throws.
			var propertyInfos = PropertyInfosCache.Get(type, () =>
			{
				// Skip read-only, as they can't be set on the target
				return type.GetRuntimeProperties()
					.Where(propertyInfo => propertyInfo.CanWrite)
					.ToDictionary(propertyInfo => propertyInfo.Name);
			});

			var context = new ReleaseCopyContext<T>(source, target, propertyInfos);
			// Only the properties the action names are written; every other target property keeps
			// its value.
			copyAction(context);
			context.Finish();
		}

		/// <summary>
		/// This is a context that can be used to control the copying of specific properties when using <see cref="CopyMonitor.PerformCopy{T}(T, T, Action{ICopyContext{T}})"/>.
		/// This is important for deep copies that may have recursive loops.
		/// </summary>
		public interface ICopyContext<T> where T : class
		{
			/// <summary>
			/// The source object being copied from.
			/// </summary>
			T Source { get; }

			/// <summary>
			/// The target object being copied to.
			/// </summary>
			T Target { get; }

			/// <summary>
			/// Copy the given property from the source to the target for the current context.
			/// </summary>
			void Copy(string propertyName);

			/// <summary>
			/// Sets the target property to the given value within the current context.
			/// </summary>
			void Set(string propertyName, object value);

			/// <summary>
			/// Marks the given property as intentionally not copied within the current context.
			/// Typically useful to break loops in object graphs.
			/// </summary>
			void DontCopy(string propertyName);
		}

		/// <summary>
		/// DontCopy and Finish do nothing here and are virtual so a derived context can track them.
		/// </summary>
		private class ReleaseCopyContext<T> : ICopyContext<T> where T : class
		{
			private readonly IReadOnlyDictionary<string, PropertyInfo> _propertyInfos;

			public ReleaseCopyContext(T source, T target, IReadOnlyDictionary<string, PropertyInfo> propertyInfos)
			{
				Source = source;
				Target = target;
				_propertyInfos = propertyInfos;
			}

			public T Source { get; }
			public T Target { get; }

			public void Copy(string propertyName)
			{
				// A name that is unknown or read-only throws KeyNotFoundException.
				var property = _propertyInfos[propertyName];
				// The value is assigned as is, so reference-type values end up shared between
				// source and target.
				var value = property.GetValue(Source);
				SetProperty(property, value);
			}

			public void Set(string propertyName, object value)
			{
				SetProperty(_propertyInfos[propertyName], value);
			}

			public virtual void DontCopy(string propertyName)
			{
			}

			protected virtual void SetProperty(PropertyInfo propertyInfo, object value)
			{
				propertyInfo.SetValue(Target, value);
			}

			public virtual void Finish()
			{
			}
		}
	}
}
