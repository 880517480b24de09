/*
 * Shows a dialog with three optional child views: a store product view and two voice account
 * views. Each one is built from a view-model property and placed in its own container. A static
 * one-way binding description links these properties and an availability message to the view
 * model, and InitializeBindings builds the context that drives the setters. Disposal releases that
 * context first and then the child views.
 */
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload;

public sealed partial class VoiceEngineStoreView : SnapDialog
{
    public VoiceEngineStoreView(VoiceEngineStoreViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// Shared by all instances; each entry pairs a view property with the view-model property it
    /// mirrors one way.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<VoiceEngineStoreView, VoiceEngineStoreViewModel>
        BindingDescription = new()
        {
            { v => v.WelderiaMovAccountViewModel, vm => vm.WelderiaMovAccountViewModel },
            { v => v.SpeechProductViewModel, vm => vm.SpeechProductViewModel },
            { v => v.StoreAvailabilityMessage, vm => vm.StoreAvailabilityMessage },
            { v => v.ElevenLabsAccountViewModel, vm => vm.ElevenLabsAccountViewModel },
        };

    private VoiceAccountView? _welderiaMovAccountView;
    private SimpleOneWayBindingContext<VoiceEngineStoreView, VoiceEngineStoreViewModel>? _bindingContext;
    private VoiceAccountView? _elevenLabsAccountView;
    private StoreProductView? _speechProductView;
    private string _storeAvailabilityMessage;

    /// <summary>
    /// Casts the data context on each read, so a data context of another type throws
    /// InvalidCastException.
    /// </summary>
    public VoiceEngineStoreViewModel ViewModel => (VoiceEngineStoreViewModel)DataContext;

    public StoreProductViewModel? SpeechProductViewModel
    {
        // Reads through the hosted view, so it returns null once that view is gone, whatever was
        // last assigned.
        get => _speechProductView?.ViewModel;
        set
        {
            // Replaces rather than updates: the old view is removed and disposed before a new one
            // is made, so assigning the same model again still rebuilds the view.
            if (_speechProductView != null)
            {
                SpeechProductContainer.Children.Remove(_speechProductView);

                _speechProductView?.Dispose();
                _speechProductView = null;
            }

            if (value != null)
            {
                _speechProductView = new StoreProductView(value);
                SpeechProductContainer.Children.Add(_speechProductView);
            }

            // A null model collapses the whole list item, not just the container.
            SpeechProductListItem.Visibility = value is not null
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    public VoiceAccountViewModel? WelderiaMovAccountViewModel
    {
        get => _welderiaMovAccountView?.ViewModel;
        set
        {
            // Same remove, dispose and rebuild sequence as the speech product setter, applied to
            // this account's container.
            if (_welderiaMovAccountView != null)
            {
                WelderiaMovAccountContainer.Children.Remove(_welderiaMovAccountView);

                _welderiaMovAccountView?.Dispose();
                _welderiaMovAccountView = null;
            }

            if (value != null)
            {
                _welderiaMovAccountView = new VoiceAccountView(value);
                WelderiaMovAccountContainer.Children.Add(_welderiaMovAccountView);
            }

            WelderiaMovAccountListItem.Visibility = value is not null
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    public VoiceAccountViewModel? ElevenLabsAccountViewModel
    {
        get => _elevenLabsAccountView?.ViewModel;
        set
        {
            // Follows the same replace-and-toggle sequence as the other account setter.
            if (_elevenLabsAccountView != null)
            {
                ElevenLabsAccountContainer.Children.Remove(_elevenLabsAccountView);

                _elevenLabsAccountView?.Dispose();
                _elevenLabsAccountView = null;
            }

            if (value != null)
            {
                _elevenLabsAccountView = new VoiceAccountView(value);
                ElevenLabsAccountContainer.Children.Add(_elevenLabsAccountView);
            }

            ElevenLabsAccountListItem.Visibility = value is not null
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    public string StoreAvailabilityMessage
    {
        get => _storeAvailabilityMessage;
        set
        {
            _storeAvailabilityMessage = value;

            // This setter and SpeechProductViewModel both write SpeechProductListItem.Visibility,
            // so whichever runs last wins; for example, an empty message makes the item visible
            // even when no product view is hosted.
            if (!string.IsNullOrEmpty(_storeAvailabilityMessage))
            {
                SpeechProductListItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                SpeechProductListItem.Visibility = Visibility.Visible;
            }
        }
    }

    protected override void InitializeBindings()
    {
        // ReSharper disable once ConstantConditionalAccessQualifier
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<VoiceEngineStoreView, VoiceEngineStoreViewModel>(
            this, ViewModel, BindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        // The binding context goes first, and every field is set to null so the property getters
        // return null after disposal.
        if (disposing)
        {
            // ReSharper disable ConstantConditionalAccessQualifier, all are null-safe
            _bindingContext?.Dispose();
            _bindingContext = null;
            _speechProductView?.UnconventionalDispose();
            _speechProductView = null;
            _welderiaMovAccountView?.UnconventionalDispose();
            _welderiaMovAccountView = null;
            _elevenLabsAccountView?.UnconventionalDispose();
            _elevenLabsAccountView = null;
            // ReSharper restore ConstantConditionalAccessQualifier
        }

        base.Dispose(disposing);
    }
}
