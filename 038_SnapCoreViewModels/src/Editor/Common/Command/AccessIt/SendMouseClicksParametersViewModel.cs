/*
 * Edits an AccessItSendClick command's click type, hold flag and delay, reading and writing each
 * value directly on the command object. The click type and the delay are edited in sub editors
 * opened by assigning SubEditorViewModel. Those sub editors bind to MouseClickType and DelayTime
 * by property name, so their setters carry the change into the command. Localize runs at
 * construction, sets every label from Strings, and relocalizes any open sub editor.
 */
using System;
using MvvmCross.ViewModels;
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt;

public class SendMouseClicksParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel
{
    #region Fields

    private readonly AccessItSendClick _command;
    private readonly string _parentTitleKey;
    private IPageSetEditor _editor;
    private IMvxViewModel _subEditorViewModel;

    #endregion

    #region Localization fields

    private string _pageTitleText;
    private string _parentTitle;
    private string _mouseClickText;
    private string _holdClickText;
    private string _delayClickText;

    #endregion

    #region Constructor

    public SendMouseClicksParametersViewModel(AccessItSendClick command, IPageSetEditor editor, string parentTitleKey, Action onDone)
    {
        _command = command;
        _parentTitleKey = parentTitleKey;
        // Set through the property before any sub editor exists, because the delay sub editor's
        // factory receives it.
        Editor = editor;

        Localize();
    }

    #endregion

    public Type ActualViewModelType { get; } = typeof(SendMouseClicksParametersViewModel);

    #region Localization Properties

    public string ParentTitle
    {
        get => _parentTitle;
        private set
        {
            if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            _parentTitle = value;
            RaisePropertyChanged();

        }
    }

    public string MouseClickText
    {
        get => _mouseClickText;
        private set
        {
            if (string.Equals(_mouseClickText, value, StringComparison.Ordinal))
            {
                return;
            }

            _mouseClickText = value;
            RaisePropertyChanged();
        }
    }

    public string HoldClickText
    {
        get => _holdClickText;
        private set
        {
            if (string.Equals(_holdClickText, value, StringComparison.Ordinal))
            {
                return;
            }

            _holdClickText = value;
            RaisePropertyChanged();
        }
    }

    public string DelayClickText
    {
        get => _delayClickText;
        private set
        {
            if (string.Equals(_delayClickText, value, StringComparison.Ordinal))
            {
                return;
            }

            _delayClickText = value;
            RaisePropertyChanged();
        }
    }
    
    #endregion

    #region AccessItInputEvent MouseClickType

    /// <summary>
    /// DelayTime is divided by 1000 and shown with one decimal and an "s" suffix, so 2500 reads
    /// 2.5s (the decimal separator follows the current culture). A delay of 0 shows the localized
    /// "none" text.
    /// </summary>
    public string DelayTimeText
    {
        get
        {
            if (DelayTime != 0)
            {
                return $"{DelayTime / 1000f:F1}s";
            }
            else
            {
                return Strings.AccessItEventDelayNone;
            }
        }
    }


    /// <summary>
    /// Hold applies only to click types other than LeftDouble. Switching to LeftDouble disables the
    /// option but leaves the stored Hold value as it is.
    /// </summary>
    public bool IsHoldClickEnabled => MouseClickType != AccessItClickType.LeftDouble;

    /// <summary>
    /// Setting a new value also closes any open sub editor, so choosing a click type in the enum
    /// picker dismisses it. IsHoldClickEnabled is raised because it depends on this value.
    /// </summary>
    public AccessItClickType MouseClickType
    {
        get => _command.ClickType;
        set
        {
            if (MouseClickType == value)
            {
                return;
            }

            _command.ClickType = value;
            SubEditorViewModel = null;

            RaisePropertyChanged(nameof(IsHoldClickEnabled));
            RaisePropertyChanged();
        }
    }

    #endregion

    #region AccessItInputEvent HoldClick

    /// <summary>
    /// Writes straight to the command, whether or not IsHoldClickEnabled is true.
    /// </summary>
    public bool HoldClick
    {
        get => _command.Hold;
        set
        {
            if (HoldClick == value)
            {
                return;
            }

            _command.Hold = value;
            RaisePropertyChanged();
        }
    }

    #endregion

    #region AccessItInputEvent DelayTime

    /// <summary>
    /// The delay sub editor sets this by name. Because DelayTimeText is derived from it, a change
    /// raises notifications for both.
    /// </summary>
    public int DelayTime
    {
        get => _command.Delay;
        set
        {
            if (DelayTime == value)
            {
                return;
            }

            _command.Delay = value;

            RaisePropertyChanged(nameof(DelayTimeText));
            RaisePropertyChanged();
        }
    }

    #endregion


    #region ICommandParametersEditorViewModel implementation

    public CommandHandler Command => _command;

    public string PageTitleText
    {
        get => _pageTitleText;
        private set
        {
            if (string.Equals(_pageTitleText, value, StringComparison.Ordinal))
            {
                return;
            }

            _pageTitleText = value;
            RaisePropertyChanged();
        }
    }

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

    /// <summary>
    /// Only raises a change notification; closing a sub editor here triggers no other refresh.
    /// </summary>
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

    #endregion

    #region Ilocalizable implementation

    /// <summary>
    /// ParentTitle is looked up by the resource key passed to the constructor; the other labels
    /// come directly from Strings.
    /// </summary>
    public void Localize()
    {
        PageTitleText = Strings.AccessItSendMouseClicksCmdName;
        ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
        MouseClickText = Strings.AccessItSendMouseClickText;
        HoldClickText = Strings.AccessItSendMouseHoldClickText;
        DelayClickText = Strings.AccessItSendMouseDelayClickText;

        SubEditorViewModel?.TryLocalize();
    }

    #endregion

    #region Nested sub editors

    /// <summary>
    /// The string arguments are resource keys. The click type picker closes through the
    /// MouseClickType setter, and the delay editor closes through OnDelayTimeUpdated. Any other
    /// enum value opens nothing.
    /// </summary>
    public void ShowSubEditor(SendMouseClicksParametersSubEditor subEditor)
    {
        switch (subEditor)
        {
            case SendMouseClicksParametersSubEditor.ClickType:
                SubEditorViewModel = new EnumPickerViewModel(
                    this,
                    nameof(MouseClickType),
                    "AccessItSendMouseClicksSelectClick",
                    "AccessItSendMouseClicksCmdName"
                );
                break;
            case SendMouseClicksParametersSubEditor.DelayTime:
                SubEditorViewModel = AccessItDelayTimeViewModel.Factory(
                    Editor,
                    this,
                    nameof(DelayTime),
                    "AccessItSendMouseDelayClickText",
                    "AccessItSendMouseClicksCmdName",
                    OnDelayTimeUpdated
                );
                break;
        }
    }

    /// <summary>
    /// Called back by the delay editor to close itself once the delay has been updated.
    /// </summary>
    private void OnDelayTimeUpdated()
    {
        SubEditorViewModel = null;
    }

    #endregion
}
