/*
 * Builds the localization key for an OptionalAccessMethodType value, prefixed with the
 * AccessMethodType type name. NA maps to "NA", Name gives "AccessMethodType_<value>", Description
 * appends "_Description", and any other option gives null.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Converters;
using Briteza.Access;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class OptionalAccessMethodTypeValueConverter : MvxEnumValueConverter<OptionalAccessMethodType>
    {
        protected override string GetKey(OptionalAccessMethodType value, ValueConverterOption option)
        {
            if (value == OptionalAccessMethodType.NA) { return "NA"; }
            var typeName = typeof(AccessMethodType).Name;
            
            switch (option)
            {
                case ValueConverterOption.Name:
                    return $"{typeName}_" + value;

                case ValueConverterOption.Description:
                    return $"{typeName}_{value}_Description";
            }

            return null;
        }
    }
}
