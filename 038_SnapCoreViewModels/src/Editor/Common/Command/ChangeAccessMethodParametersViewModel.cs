/*
 * Edits the primary and optional secondary access method of a ChangeAccessMethod command, writing
 * each choice straight into the command and keeping a localized display name for each alongside
 * it. ShowSubEditor puts an EnumPickerViewModel in SubEditorViewModel that is tied by name to
 * AccessMethod1Type or AccessMethod2Type. A value written through those properties updates the
 * command and the label, then sets SubEditorViewModel to null to close the picker. The secondary
 * slot is stored on the command as a nullable AccessMethodType but is shown as an
 * OptionalAccessMethodType, whose NA member stands for no value. Localize refreshes all text and
 * passes the call on to an open picker.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using Briteza.Access;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class ChangeAccessMethodParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel
    {
        /// <summary>
        /// Every access method reported by the IoC-resolved IAccessMethodTypeService, boxed as
        /// System.Enum so it can be handed to the primary picker as its list of choices.
        /// </summary>
        private readonly IEnumerable<System.Enum> _accessMethods;
        /// <summary>
        /// Shared converter that GetName uses to turn an access method into its display name.
        /// </summary>
        private readonly AccessMethodTypeValueConverter _nameConverter = new AccessMethodTypeValueConverter();
        private readonly ChangeAccessMethod _command;
        private readonly string _parentTitleKey;

        private string _parentTitle;

        private string _headerLabel;

        private string _accessMethod1Label;

        private string _accessMethod1LabelValue;

        private string _accessMethod2Label;

        private string _accessMethod2LabelValue;

        private string _pageTitleText;
        private IPageSetEditor _editor;
        private IMvxViewModel _subEditorViewModel;

        /// <summary>
        /// Stores the command, editor and parent title key before calling Localize, which reads
        /// them to fill the labels, so this order must hold.
        /// </summary>
        public ChangeAccessMethodParametersViewModel(ChangeAccessMethod changeAccessMethodCommand, IPageSetEditor editor, string parentTitleKey)
        {
            _command = changeAccessMethodCommand;
            Editor = editor;
            _parentTitleKey = parentTitleKey;
            _accessMethods = CoreIoc.Provider.Resolve<IAccessMethodTypeService>().GetAllAccessMethods().Cast<System.Enum>();
            Localize();
        }

        public string ParentTitle
        {
            get => _parentTitle;

            private set
            {
                if (string.Equals(_parentTitle, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _parentTitle = value;
                RaisePropertyChanged();
            }
        }

        public string HeaderLabel
        {
            get => _headerLabel;

            private set
            {
                if (string.Equals(_headerLabel, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _headerLabel = value;
                RaisePropertyChanged();
            }
        }

        public string AccessMethod1Label
        {
            get => _accessMethod1Label;

            private set
            {
                if (string.Equals(_accessMethod1Label, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _accessMethod1Label = value;
                RaisePropertyChanged();
            }
        }

        public string AccessMethod1LabelValue
        {
            get => _accessMethod1LabelValue;

            private set
            {
                if (string.Equals(_accessMethod1LabelValue, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _accessMethod1LabelValue = value;
                RaisePropertyChanged();
            }
        }

        public string AccessMethod2Label
        {
            get => _accessMethod2Label;

            private set
            {
                if (string.Equals(_accessMethod2Label, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _accessMethod2Label = value;
                RaisePropertyChanged();
            }
        }

        public string AccessMethod2LabelValue
        {
            get => _accessMethod2LabelValue;

            private set
            {
                if (string.Equals(_accessMethod2LabelValue, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _accessMethod2LabelValue = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Has no backing field: it reads and writes the command's PrimaryAccessMethod, so the
        /// command stays the single holder of the value.
        /// </summary>
        public AccessMethodType AccessMethod1Type
        {
            get => _command.PrimaryAccessMethod;

            set
            {
                // Skipping an equal value avoids closing the picker and raising notifications when
                // the same method is chosen again.
                if (this.AccessMethod1Type == value)
                {
                    return;
                }

                // SetAccessMethod1Type already raises a change for this property, so the call
                // after it sends a second notification for the same name.
                SetAccessMethod1Type(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Presents the command's nullable SecondaryAccessMethod as an OptionalAccessMethodType;
        /// for example, a null secondary reads here as NA.
        /// </summary>
        public OptionalAccessMethodType AccessMethod2Type
        {
            get => NormalToOptional(_command.SecondaryAccessMethod);

            set
            {
                if (this.AccessMethod2Type == value)
                {
                    return;
                }

                // The value is converted back to a nullable value on the command, so choosing NA
                // stores null.
                SetAccessMethod2Type(value);
                RaisePropertyChanged();
            }
        }

        public CommandHandler Command => _command;

        public string PageTitleText
        {
            get => _pageTitleText;

            private set
            {
                if (string.Equals(_pageTitleText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _pageTitleText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Returns the runtime type, so a subclass would report its own type rather than this one.
        /// </summary>
        public System.Type ActualViewModelType => this.GetType();

        public IPageSetEditor Editor
        {
            get => _editor;

            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                _editor = value;
                RaisePropertyChanged();
            }
        }

        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;

            set
            {
                if (Equals(_subEditorViewModel, value))
                {
                    return;
                }

                _subEditorViewModel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Public so it can be called again when the culture changes; the secondary label falls
        /// back to Strings.NA when the command has no secondary method.
        /// </summary>
        public void Localize()
        {
            PageTitleText = Strings.ChangeAccessMethodCmdNameKey;
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            HeaderLabel = Strings.AccessMethodsTitle;
            AccessMethod1Label = Strings.AccessMethod1Title;
            AccessMethod1LabelValue = GetName(_nameConverter, _command.PrimaryAccessMethod);
            AccessMethod2Label = Strings.AccessMethod2Title;
            AccessMethod2LabelValue = _command.SecondaryAccessMethod.HasValue
                ? GetName(_nameConverter, _command.SecondaryAccessMethod.Value)
                : Strings.NA;

            // The picker may not be open, hence the null-conditional call.
            SubEditorViewModel?.TryLocalize();
        }

        /// <summary>
        /// Both pickers write their choice back through the named property on this instance and are
        /// titled from the access-method title key, with the command-name key as parent. Only the
        /// primary picker gets the explicit _accessMethods list; the secondary one gets null in
        /// that position. Any other enum value leaves the current sub-editor untouched.
        /// </summary>
        public void ShowSubEditor(ChangeAccessMethodParametersSubEditor subEditor)
        {
            switch (subEditor)
            {
                case ChangeAccessMethodParametersSubEditor.AccessMethod1:
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(AccessMethod1Type), "AccessMethod1Title", "ChangeAccessMethodCmdNameKey", _accessMethods, null, true);
                    break;
                case ChangeAccessMethodParametersSubEditor.AccessMethod2:
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(AccessMethod2Type), "AccessMethod2Title", "ChangeAccessMethodCmdNameKey", null, null, true);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// The command is written first so that the label and the notification raised here reflect
        /// the new value; setting SubEditorViewModel to null dismisses the picker.
        /// </summary>
        private void SetAccessMethod1Type(AccessMethodType accessMethodType)
        {
            _command.PrimaryAccessMethod = accessMethodType;
            AccessMethod1LabelValue = GetName(_nameConverter, accessMethodType);
            SubEditorViewModel = null;
            RaisePropertyChanged(nameof(AccessMethod1Type));
        }

        /// <summary>
        /// Raises changes for both access method properties after updating the command and the
        /// secondary label, and dismisses the picker as the primary setter does.
        /// </summary>
        private void SetAccessMethod2Type(OptionalAccessMethodType optionalAccessMethodType)
        {
            _command.SecondaryAccessMethod = OptionalToNormal(optionalAccessMethodType);
            AccessMethod2LabelValue = _command.SecondaryAccessMethod.HasValue
                ? GetName(_nameConverter, _command.SecondaryAccessMethod.Value)
                : Strings.NA;
            SubEditorViewModel = null;
            RaisePropertyChanged(nameof(AccessMethod1Type));
            RaisePropertyChanged(nameof(AccessMethod2Type));
        }

        /// <summary>
        /// Asks the converter for the Name form of the value and casts the result to string; the
        /// cast throws if the converter returns something that is not a string.
        /// </summary>
        private static string GetName(AccessMethodTypeValueConverter converter, AccessMethodType accessMethod)
        {
            return (string)converter.Convert(accessMethod, null, ValueConverterOption.Name, null);
        }

        /// <summary>
        /// Maps NA, and any member not listed, to null, and maps every listed member to the
        /// AccessMethodType of the same name.
        /// </summary>
        private static AccessMethodType? OptionalToNormal(OptionalAccessMethodType optionalAccessMethodType)
        {
            switch (optionalAccessMethodType)
            {
                case OptionalAccessMethodType.NA:
                    return null;
                case OptionalAccessMethodType.Touch:
                    return AccessMethodType.Touch;
                case OptionalAccessMethodType.TouchEnter:
                    return AccessMethodType.TouchEnter;
                case OptionalAccessMethodType.TouchExit:
                    return AccessMethodType.TouchExit;
                case OptionalAccessMethodType.MouseDwell:
                    return AccessMethodType.MouseDwell;
                case OptionalAccessMethodType.Scanning:
                    return AccessMethodType.Scanning;
                case OptionalAccessMethodType.GazeSelection:
                    return AccessMethodType.GazeSelection;
                case OptionalAccessMethodType.AuditoryTouch:
                    return AccessMethodType.AuditoryTouch;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Null maps to NA; any AccessMethodType without a case here falls through to Touch, so
        /// such a value would show as Touch in the picker.
        /// </summary>
        private static OptionalAccessMethodType NormalToOptional(AccessMethodType? accessMethodType)
        {
            if (!accessMethodType.HasValue)
            {
                return OptionalAccessMethodType.NA;
            }

            switch (accessMethodType.Value)
            {
                case AccessMethodType.Touch:
                    return OptionalAccessMethodType.Touch;
                case AccessMethodType.TouchEnter:
                    return OptionalAccessMethodType.TouchEnter;
                case AccessMethodType.TouchExit:
                    return OptionalAccessMethodType.TouchExit;
                case AccessMethodType.MouseDwell:
                    return OptionalAccessMethodType.MouseDwell;
                case AccessMethodType.Scanning:
                    return OptionalAccessMethodType.Scanning;
                case AccessMethodType.GazeSelection:
                    return OptionalAccessMethodType.GazeSelection;
                case AccessMethodType.AuditoryTouch:
                    return OptionalAccessMethodType.AuditoryTouch;
                default:
                    return OptionalAccessMethodType.Touch;
            }
        }
    }
}
