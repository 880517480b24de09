/*
 * Mirrors the state of a secondary display controller, plus the indicator style from global
 * settings, into notifying properties a view can bind to. The constructor creates two binding
 * contexts, one per source, each pairing view-model properties with source properties through a
 * static description. Apart from the icon, the private setters are written only through those
 * contexts, and each setter raises a change only when the value differs. The background color is
 * fixed and the icon is loaded once. Dispose releases both contexts.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.SecondaryDisplay;

namespace Snap.Core.ViewModels.Content;

public class SecondaryDisplayViewModel : SnapViewModelBase, IDisposable
{
    /// <summary>
    /// Shared by every instance and never changed, so BackgroundColor raises no change
    /// notification.
    /// </summary>
    private static readonly BritezaColor _backgroundColor = BritezaColors.DarkSecondaryDisplayMirror;

    /// <summary>
    /// Only the indicator style comes from global settings; every other bound property is taken
    /// from the controller.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<SecondaryDisplayViewModel, IGlobalSettings> GlobalSettingsBindingDescription =
        new()
        {
            { vm => vm.IndicatorStyle, m => m.SecondaryDisplayIndicatorStyle }
        };

    private static readonly SimpleOneWayBindingDescription<SecondaryDisplayViewModel, ISecondaryDisplayController> BindingDescription =
        new()
        {
            { vm => vm.DisplayLines, m => m.DisplayLines },
            { vm => vm.DisplayInfo, m => m.DisplayInfo },
            { vm => vm.Mode, m => m.Mode },
            { vm => vm.FontFamily, m => m.FontFamily },
            { vm => vm.GrammarIsRightToLeft, m => m.GrammarIsRightToLeft },
            { vm => vm.ForegroundColor, m => m.ForegroundColor }
        };

    private readonly IGlobalSettings _globalSettings;
    private readonly ISecondaryDisplayController _secondaryDisplayController;

    private SimpleOneWayBindingContext<SecondaryDisplayViewModel, IGlobalSettings> _globalSettingsBindingContext;
    private SecondaryDisplayIndicatorStyle _indicatorStyle;
    private SimpleOneWayBindingContext<SecondaryDisplayViewModel, ISecondaryDisplayController> _secondaryDisplayBindingContext;
    private SecondaryDisplayMode _mode;
    private DisplayInfo _displayInfo;
    private IReadOnlyList<string> _displayLines;
    private string _fontFamily;
    private bool _grammarIsRightToLeft;
    private BritezaColor _foregroundColor;
    private IBritezaImage _iconIndicator;

    public SecondaryDisplayViewModel(ISecondaryDisplayController secondaryDisplayController)
    {
        // Resolved from the container rather than passed in, so IGlobalSettings and
        // IResourceService must be registered before construction.
        _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
        _secondaryDisplayController = secondaryDisplayController;

        // Loaded once here. IconIndicator is not in either binding description, so it keeps this
        // image for the view model's lifetime.
        IconIndicator = CoreIoc.Provider.Resolve<IResourceService>().GetImage("partner_window_icon_indicator.emf");

        // The contexts are created last, after the fields they rely on are set. The controller
        // bound here is the same instance stored in the field.
        _globalSettingsBindingContext =
            new SimpleOneWayBindingContext<SecondaryDisplayViewModel, IGlobalSettings>(this,
                                                                                       _globalSettings,
                                                                                       GlobalSettingsBindingDescription,
                                                                                       true);

        _secondaryDisplayBindingContext =
            new SimpleOneWayBindingContext<SecondaryDisplayViewModel, ISecondaryDisplayController>(this,
                                                                                                   secondaryDisplayController,
                                                                                                   BindingDescription,
                                                                                                   true);
    }

    public SecondaryDisplayIndicatorStyle IndicatorStyle
    {
        get => _indicatorStyle;
        private set
        {
            if (_indicatorStyle == value)
            {
                return;
            }

            _indicatorStyle = value;
            RaisePropertyChanged();
        }
    }

    public SecondaryDisplayMode Mode
    {
        get => _mode;
        private set
        {
            if (_mode == value)
            {
                return;
            }

            _mode = value;
            RaisePropertyChanged();
        }
    }

    public DisplayInfo DisplayInfo
    {
        get => _displayInfo;
        private set
        {
            // Uses the default comparer, so if DisplayInfo defines its own equality, an equal
            // value arriving again raises no notification.
            if (EqualityComparer<DisplayInfo>.Default.Equals(_displayInfo, value))
            {
                return;
            }

            _displayInfo = value;
            RaisePropertyChanged();
        }
    }

    public IReadOnlyList<string> DisplayLines
    {
        get => _displayLines;
        private set
        {
            // Calls object.Equals on the list instance. Unless the list type overrides equality, a
            // new list holding the same lines still counts as a change and is raised.
            if (Equals(_displayLines, value))
            {
                return;
            }

            _displayLines = value;
            RaisePropertyChanged();
        }
    }

    public string FontFamily
    {
        get => _fontFamily;
        private set
        {
            if (string.Equals(_fontFamily, value, StringComparison.Ordinal))
            {
                return;
            }

            _fontFamily = value;
            RaisePropertyChanged();
        }
    }

    public bool GrammarIsRightToLeft
    {
        get => _grammarIsRightToLeft;
        private set
        {
            if (_grammarIsRightToLeft == value)
            {
                return;
            }

            _grammarIsRightToLeft = value;
            RaisePropertyChanged();
        }
    }

    public BritezaColor BackgroundColor => _backgroundColor;

    public BritezaColor ForegroundColor
    {
        get => _foregroundColor;
        private set
        {
            if (Equals(_foregroundColor, value))
            {
                return;
            }

            _foregroundColor = value;
            RaisePropertyChanged();
        }
    }

    public IBritezaImage IconIndicator
    {
        get => _iconIndicator;
        private set
        {
            if (Equals(_iconIndicator, value))
            {
                return;
            }

            _iconIndicator = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Standard dispose pattern: the suppress call tells the runtime that no finalization is needed
    /// after explicit disposal.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Each context is nulled after disposal, so a second Dispose call finds nothing to
            // release.
            _globalSettingsBindingContext?.Dispose();
            _globalSettingsBindingContext = null;

            _secondaryDisplayBindingContext?.Dispose();
            _secondaryDisplayBindingContext = null;
        }
    }
}
