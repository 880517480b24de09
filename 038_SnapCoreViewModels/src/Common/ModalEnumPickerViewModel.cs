using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

using MvvmCross.Commands;
using MvvmCross.Converters;

using Snap.Core.Locale;

using Briteza.Sas;

namespace Snap.Core.ViewModels.Common
{
    ///<summary>Presents a popup dialog with a list of values that can be selected from. Taken from PropEdit.</summary>
    public class ModalEnumPickerViewModel<T> : ModalPropertyViewModel<T>
    {
        ///<summary>Enum items given to the viewmodel.</summary>
        IEnumerable<EnumItem<T>> _valueOptions;

        ///<summary>Protects us from recursion in the SelectedItem, <see cref="PropEditViewModel{T}.Value"/> setters</summary>
        protected bool _baseValuePropertyWasSetDirectly;
        ///<summary>Current item that has been selected.</summary>
        protected EnumItem<T> _selectedItem;

        ///<summary>Constructor</summary>
        public ModalEnumPickerViewModel(object ownerInstance, string propertyName, Action<ModalResult> resultAction, IEnumerable<T> overrideEnum = null, IMvxValueConverter converter = null) : base(ownerInstance, propertyName, null, null, resultAction)
        {
            // get the values in the enumeration if none were specified.
            if (overrideEnum == null)
            {
                // Enum.GetValues throws when T is not an enum type, so an overrideEnum list is
                // required for non-enum T.
                InitValues(converter);
            }
            // otherwise, use the specified values
            else
            {
                // ToList builds the EnumItem instances once, so the selection lookup below and
                // later IsSelected flags refer to the same objects the view shows.
                this.ValueOptions = overrideEnum.Select(x => new EnumItem<T>(x, converter)).ToList();
            }

            // set the current selection.
            _selectedItem = this.ValueOptions.FirstOrDefault(x => Equals(x.Value, this.Value));
            // No item matches when the current Value is not among the options; nothing is then
            // marked selected.
            if (_selectedItem != null)
            {
                _selectedItem.IsSelected = true;
            }

            this.SelectItemCommand = new MvxCommand<EnumItem<T>>(value => this.SelectedItem = value);

            this.Localize();
            // Left false until the end of construction, so Value changes raised before the options
            // exist do not try to look up SelectedItem.
            this._baseValuePropertyWasSetDirectly = true;
        }

        ///<summary>Values that can be selected from.</summary>
        public IEnumerable<EnumItem<T>> ValueOptions
        {
            get => _valueOptions;
            private set
            {
                if (Equals(_valueOptions, value))
                {
                    return;
                }
                _valueOptions = value;
                this.RaisePropertyChanged(() => this.ValueOptions);
            }
        }

        ///<summary>Command to have value selected.</summary>
        public IMvxCommand SelectItemCommand { get; }

        ///<summary>Selected value.</summary>
        public virtual EnumItem<T> SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Choosing the item that is already selected is a no-op, so it does not close the
                // dialog a second time.
                if (Equals(_selectedItem, value))
                {
                    return;
                }
                _selectedItem = value;
                this.RaisePropertyChanged(() => this.SelectedItem);
                // Cleared while this setter writes Value, so OnValueChanged does not look the item
                // up again; it is restored after the write.
                _baseValuePropertyWasSetDirectly = false;
                if (_selectedItem != null)
                {
                    this.Value = _selectedItem.Value;
                    // A non-null pick commits the value and closes with Ok. A null pick resets
                    // Value to default(T) and leaves the dialog open.
                    this.Close(Snap.Core.ViewModels.Common.ModalResult.Ok);
                }
                else
                {
                    this.Value = default(T);
                }
                _baseValuePropertyWasSetDirectly = true;
            }
        }

        ///<summary>Set the selected value when it changes.</summary>
        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            // Only Value changes that did not come from the SelectedItem setter re-sync the
            // selection. A value not among the options yields null.
            if (_baseValuePropertyWasSetDirectly)
            {
                // The field is written directly rather than through SelectedItem, so an outside
                // Value change never closes the dialog.
                this._selectedItem = this.ValueOptions.FirstOrDefault(x => Equals(x.Value, this.Value));
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        ///<summary>Initialize the value options based on the data access enumeration.</summary>
        private void InitValues(IMvxValueConverter converter)
        {
            IEnumerable<T> enumValues = Enum.GetValues(typeof(T)).Cast<T>();
            this.ValueOptions = enumValues.Select(x => new EnumItem<T>(x, converter)).ToList();
        }
    }
}
