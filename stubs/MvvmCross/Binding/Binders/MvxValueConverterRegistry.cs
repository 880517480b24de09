// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Converters;

namespace MvvmCross.Binding.Binders
{
    /// <summary>
    /// Value converters by name; names are case-sensitive.
    /// </summary>
    public class MvxValueConverterRegistry : IMvxValueConverterRegistry
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public void AddOrOverwrite(string name, IMvxValueConverter converter)
        {
            _converters[name] = converter;
        }

        /// <summary>
        /// Registers one instance of every concrete, non-generic converter class with a public
        /// parameterless constructor in the assemblies, named after the class without a trailing
        /// "ValueConverter" or "Converter". A later class overwrites an earlier one of the same name.
        /// </summary>
        public void Fill(IEnumerable<Assembly> assemblies)
        {
            foreach (Assembly assembly in assemblies.Distinct())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters ||
                        !typeof(IMvxValueConverter).IsAssignableFrom(type) ||
                        type.GetConstructor(Type.EmptyTypes) == null)
                    {
                        continue;
                    }

                    AddOrOverwrite(ConverterName(type.Name), (IMvxValueConverter)Activator.CreateInstance(type));
                }
            }
        }

        private static string ConverterName(string typeName)
        {
            foreach (string suffix in new[] { "ValueConverter", "Converter" })
            {
                if (typeName.Length > suffix.Length && typeName.EndsWith(suffix, StringComparison.Ordinal))
                {
                    return typeName.Substring(0, typeName.Length - suffix.Length);
                }
            }

            return typeName;
        }
    }
}
