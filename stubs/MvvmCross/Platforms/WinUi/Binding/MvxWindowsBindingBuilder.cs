// Replacement of MvvmCross written for this build from the program's calls.
using MvvmCross.Binding.Binders;
using MvvmCross.Converters;
using MvvmCross.IoC;

namespace MvvmCross.Platforms.WinUi.Binding
{
    /// <summary>
    /// Registers the binding services of the WinUI platform in the container: the value converter
    /// registry that MvvmCross bindings look converters up in.
    /// </summary>
    public class MvxWindowsBindingBuilder
    {
        public enum BindingType
        {
            MvvmCross
        }

        private readonly BindingType _bindingType;

        public MvxWindowsBindingBuilder(BindingType bindingType)
        {
            _bindingType = bindingType;
        }

        public void DoRegistration(IMvxIoCProvider iocProvider)
        {
            if (_bindingType == BindingType.MvvmCross)
            {
                iocProvider.RegisterSingleton<IMvxValueConverterRegistry>(new MvxValueConverterRegistry());
            }
        }
    }
}
