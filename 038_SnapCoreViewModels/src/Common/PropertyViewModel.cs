namespace Snap.Core.ViewModels.Common
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using Snap.Core.ViewModels.Utilities;

    /// <summary>
    /// Base view model providing a way to bind view model's own properties to views.
    /// </summary>
    public abstract class PropertyViewModel : SnapViewModelBase, IDisposable
    {
        /// <summary>The owner of the bound property.</summary>
        protected readonly object _propertyOwner;

        /// <summary>The bound property information.</summary>
        protected PropertyInfo _propertyInfo;
        /// <summary>
        /// Handle of the subscription to the owner's change notifications. Dispose releases it.
        /// </summary>
        private IDisposable _valueChangedSubscription;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyViewModel" /> class.
        /// </summary>
        /// <param name="ownerInstance">The class instance that owns the property.</param>
        private PropertyViewModel(object ownerInstance)
        {
            // A null owner binds the view model to one of its own properties, declared on the
            // subclass.
            _propertyOwner = ownerInstance ?? this;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyViewModel" /> class.
        /// </summary>
        /// <param name="ownerInstance">The class instance that owns the property.</param>
        /// <param name="propertyName">The name of the property.</param>
        protected PropertyViewModel(object ownerInstance, string propertyName)
            : this(ownerInstance)
        {
            // An empty name also throws ArgumentNullException, not ArgumentException.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            SetPropertyInfo(propertyName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyViewModel" /> class.
        /// </summary>
        /// <param name="ownerInstance">The class instance that owns the property.</param>
        /// <param name="propertyInfo">The property information.</param>
        protected PropertyViewModel(object ownerInstance, PropertyInfo propertyInfo)
            : this(ownerInstance)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException(nameof(propertyInfo));
            }

            SetPropertyInfo(propertyInfo);
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public object Value
        {
            // Reflection access. It throws if the property has no getter (on read) or no setter
            // (on write).
            get => _propertyInfo.GetValue(_propertyOwner);

            set => _propertyInfo.SetValue(_propertyOwner, value);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When overridden, is called when the value of the property in the
        /// <see cref="_propertyOwner"/> has changed.
        /// </summary>
        protected virtual void OnValueChanged()
        {
        }

        /// <inheritdoc/>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _valueChangedSubscription?.Dispose();
            _valueChangedSubscription = null;
        }

        /// <summary>
        /// Sets the property information.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        private void SetPropertyInfo(string propertyName)
        {
            // GetProperty matches the name case-sensitively. If the type declares two properties
            // with that name, for example a subclass that hides Value with new, it throws
            // AmbiguousMatchException.
            var prop = _propertyOwner.GetType().GetProperty(propertyName);

            if (prop == null)
            {
                throw new ArgumentException($"{nameof(propertyName)}:{propertyName} is not a valid property of {_propertyOwner.GetType().FullName}");
            }

            SetPropertyInfo(prop);
        }

        /// <summary>
        /// Sets the property information.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        private void SetPropertyInfo(PropertyInfo propertyInfo)
        {
            // The caller must pass a property declared on the owner's type or one of its bases, or
            // GetValue and SetValue will fail on use.
            _propertyInfo = propertyInfo;

            // Only notifications carrying this property's name trigger OnPropertyValueChanged.
            _valueChangedSubscription = _propertyOwner.SafeWeakSubscribe<object>(_propertyInfo.Name, OnPropertyValueChanged);
        }

        /// <summary>
        /// Called when the property in the <see cref="_propertyOwner" /> has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="propertyChangedEventArgs">The property changed event arguments.</param>
        private void OnPropertyValueChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Bindings are told about Value before OnValueChanged runs, so overrides run after the
            // notification has been raised.
            RaisePropertyChanged(() => Value);
            OnValueChanged();
        }
    }

    /// <summary>
    /// An extension of PropertyViewModel that manages value as a specific type instead
    /// of an object.  This prevents typecasting confusion and allows a user or an
    /// implementation to know which type of property to expect.
    /// </summary>
    public class PropertyViewModel<TPropertyType> : PropertyViewModel
    {
        /// <summary>
        /// The type check runs in both constructors, so a wrong TPropertyType fails when the object is
        /// built, not on the first read of Value.
        /// </summary>
        public PropertyViewModel(object ownerInstance, string propertyName) : base(ownerInstance, propertyName)
        {
            ValidateType();
        }

        public PropertyViewModel(object ownerInstance, PropertyInfo propertyInfo) : base(ownerInstance, propertyInfo)
        {
            ValidateType();
        }

        /// <summary>
        /// This hides the base Value. Code holding a PropertyViewModel reference still reads and
        /// writes object.
        /// </summary>
        public new TPropertyType Value
        {
            // If the stored value is null and TPropertyType is a non-nullable value type, this
            // unboxing cast throws.
            get => (TPropertyType)base.Value;
            // ReSharper disable once PropertyCanBeMadeInitOnly.Global
            set => base.Value = value;
        }

        private void ValidateType()
        {
            // The property's type must be TPropertyType itself or derive from or implement it, so
            // TPropertyType may be a base class or interface.
            if (!typeof(TPropertyType).IsAssignableFrom(_propertyInfo.PropertyType))
            {
                // A mismatch fails here at construction, rather than as an InvalidCastException on
                // a later read.
                throw new ArgumentException(
                    $"{_propertyOwner.GetType().Name}.{_propertyInfo.Name} does not return a propery type of " +
                    $"{typeof(TPropertyType)}");
            }
        }
    }
}
