/*
 * Supplies the device types the wizard offers, filling DeviceTypes once at construction and
 * exposing a localized prompt label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Locale;
using Briteza.IrAbstractionComponent.SignalLookup;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard
{
    public class RemoteWizardDeviceTypeViewModel : RemoteWizardSubViewModel<IDeviceType>, ILocalizable
    {
        /// <summary>
        /// A public field, not a property, so replacing it raises no change notification.
        /// </summary>
        public List<IDeviceType> DeviceTypes;
        private string _selectDeviceTypeLabel;
        public RemoteWizardDeviceTypeViewModel(int index, Action<IDeviceType> resultAction) : base(index, resultAction)
        {
            Localize();
            InitValues();
        }
        
        public string SelectDeviceTypeLabel
        {
            get => _selectDeviceTypeLabel;
            private set
            {
                if (Equals(_selectDeviceTypeLabel, value)) return;
                _selectDeviceTypeLabel = value;
                RaisePropertyChanged(() => SelectDeviceTypeLabel);
            }
        }

        #region ILocalizable

        public void Localize()
        {
            SelectDeviceTypeLabel = Strings.SelectDeviceType;
        }

        #endregion ILocalizable

        private void InitValues()
        {
            // Lists every value Enum.GetValues reports for IDeviceType, then sorts them with the
            // type's default comparer.
            DeviceTypes = Enum.GetValues(typeof(IDeviceType)).Cast<IDeviceType>().ToList();
            DeviceTypes.Sort();
        }
    }
}
