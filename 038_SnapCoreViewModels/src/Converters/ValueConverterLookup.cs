using MvvmCross.Converters;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Provider of the Snap value converters to support xaml binding custom value conversion.
	/// </summary>
	/// <remarks>https://www.mvvmcross.com/documentation/fundamentals/value-converters</remarks>
	internal sealed class ValueConverterLookup : IValueConverterLookup
	{
		/// <summary>
		/// Keys are case-insensitive, so "britezaColorToString" finds the same converter.
		/// </summary>
		private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>(StringComparer.OrdinalIgnoreCase);

		private const string ConverterSuffix = "ValueConverter";

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ValueConverterLookup()
		{
			// find value converter classes in this assembly that match the expected convention and add to the map.
			foreach (Type type in typeof(ValueConverterLookup).Assembly.GetTypes()
				.Where(t => t.IsClass &&
					!t.IsAbstract &&
					!t.ContainsGenericParameters &&
					typeof(IMvxValueConverter).IsAssignableFrom(t) &&
					t.GetConstructors().Any(ctor => ctor.GetParameters().Length == 0)))
			{
				// A trailing "ValueConverter" is dropped. StaticFeedbackValueConverter registers
				// as "StaticFeedback", for example.
				string name = type.Name;
				if (name.EndsWith(ConverterSuffix, StringComparison.Ordinal))
				{
					name = name.Substring(0, name.Length - ConverterSuffix.Length);
				}
				// On a name clash, the type GetTypes returns first is kept.
				if (!_converters.ContainsKey(name))
				{
					// One instance per name is shared by every binding that uses it.
					_converters[name] = (IMvxValueConverter)Activator.CreateInstance(type);
				}
			}
		}

		/// <summary>
		/// Given a value converter name, return an instance of that value converter.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public object Find(string name)
		{
			// Unknown names return null.
			_converters.TryGetValue(name, out IMvxValueConverter converter);
			return converter;
		}
	}
}
