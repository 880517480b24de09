/*
 * Makes a localizable property view model closable like a modal. Close first calls the OnClosing
 * hook and then hands the result to the callback given at construction, if there is one.
 * CancelCommand is created in both constructors and closes with ModalResult.Cancel.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Common;

public abstract class ModalPropertyViewModel<TPropertyType> : LocalizablePropertyViewModel<TPropertyType>
{
    protected readonly Action<ModalResult> _resultAction;

    protected ModalPropertyViewModel(object ownerInstance, string propertyName, string titleKey,
        string parentTitleKey,
        Action<ModalResult> resultAction) : base(
        ownerInstance, propertyName, titleKey, parentTitleKey)
    {
        _resultAction = resultAction;
        CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));
    }

    protected ModalPropertyViewModel(object ownerInstance, PropertyInfo propertyInfo, string titleKey,
        string parentTitleKey,
        Action<ModalResult> resultAction) : base(
        ownerInstance, propertyInfo, titleKey, parentTitleKey)
    {
        _resultAction = resultAction;
        CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));
    }

    public ICommand CancelCommand { get; }

    /// <summary>
    /// Subclasses see the result in OnClosing before the callback runs; with a null callback, Close
    /// only runs the hook.
    /// </summary>
    public void Close(ModalResult result)
    {
        OnClosing(result);
        _resultAction?.Invoke(result);
    }

    protected virtual void OnClosing(ModalResult result)
    {
    }
}
