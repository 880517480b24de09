/*
 * Presents an AtlasFetchStatus for display: a one-way binding copies its text key, mode and
 * percent into matching properties here. Setting the text key localizes it again with a culture
 * fixed at construction. Setting the mode picks which progress indicator is visible, and setting
 * the background color recomputes a contrasting text color. The view model reads the status but
 * never writes to it.
 */
using System;
using System.Globalization;

namespace Snap.Core.ViewModels.Atlas
{
  using Snap.Core.Common;
  using Snap.Core.Locale;

  public class AtlasFetchStatusViewModel : SnapViewModelBase, ILocalizable, IDisposable
  {
    #region FieldDescriptions

    private static readonly SimpleOneWayBindingDescription<AtlasFetchStatusViewModel, AtlasFetchStatus>
      AtlasFetchStatusBindingDescription =
        new SimpleOneWayBindingDescription<AtlasFetchStatusViewModel, AtlasFetchStatus>
        {
          {vm => vm.StatusTextKey, m => m.StatusTextKey},
          {vm => vm.StatusType, m => m.StatusType},
          {vm => vm.DeterminateProgressPercent, m => m.DeterminatePercent},
        };

    #endregion

    private SimpleOneWayBindingContext<AtlasFetchStatusViewModel, AtlasFetchStatus> _atlasFetchStatusBindingContext;

    private BritezaColor _backgroundColor;

    private AtlasFetchStatus _fetchStatus;

    private string _statusTextKey;

    private FetchStatusType _statusType;

    public AtlasFetchStatusViewModel(AtlasFetchStatus fetchStatus, CultureInfo localizationCulture)
    {
      this._fetchStatus = fetchStatus;
      // A null culture falls back to the localizer's locale at the time of construction;
      // LocalizationCulture never changes afterward.
      this.LocalizationCulture = localizationCulture ?? Localizer.Instance.CurrentLocale;

      // Held until Dispose(bool) disposes it, and until then updates to the shared status keep
      // arriving.
      this._atlasFetchStatusBindingContext = new SimpleOneWayBindingContext<AtlasFetchStatusViewModel, AtlasFetchStatus>(this,
                                                _fetchStatus,
                                                AtlasFetchStatusBindingDescription);
    }

    public string StatusTextKey
    {
      get => this._statusTextKey;
      set
      {
        // The comparison is ordinal, so keys that differ only in case count as different and cause
        // a new lookup.
        if (string.Equals(this._statusTextKey, value, StringComparison.Ordinal))
          return;

        this._statusTextKey = value;
        this.RaisePropertyChanged(() => this.StatusTextKey);
        // Localizing in the setter keeps LocalizedStatusText in step with each new key without a
        // separate call.
        this.Localize();
      }
    }

    public CultureInfo LocalizationCulture { get; }

    public BritezaColor BackgroundColor
    {
      get => this._backgroundColor;
      set
      {
        if (Equals(this._backgroundColor, value))
          return;

        this._backgroundColor = value;
        this.RaisePropertyChanged(() => this.BackgroundColor);
        this.UpdateTextColor();
      }
    }

    public BritezaColor TextColor { get; private set; }

    public string LocalizedStatusText { get; private set; }

    public FetchStatusType StatusType
    {
      get => this._statusType;
      set
      {
        // Because of this guard, a value equal to the current one leaves both visibility flags as
        // they are, and that includes the enum's default before any change, when both flags are
        // still false.
        if (this._statusType == value)
          return;

        this._statusType = value;
        this.RaisePropertyChanged(() => this.StatusType);

        // Update sub-view visibility.
        switch (this._statusType)
        {
          // Each progress mode shows exactly one indicator, and Static text shows neither.
          case FetchStatusType.Static:
            this.DeterminateProgressVisible = false;
            this.IndeterminateProgressVisible = false;
            break;
          case FetchStatusType.Determinate:
            this.DeterminateProgressVisible = true;
            this.IndeterminateProgressVisible = false;
            break;
          case FetchStatusType.Indeterminate:
            this.DeterminateProgressVisible = false;
            this.IndeterminateProgressVisible = true;
            break;
        }
      }
    }

    public int DeterminateProgressPercent { get; private set; }

    public bool DeterminateProgressVisible { get; set; }

    public bool IndeterminateProgressVisible { get; set; }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    public void Localize()
    {
      // A null key gives null text instead of a lookup.
      this.LocalizedStatusText =
        this.StatusTextKey != null
          ? Localizer.Instance.Localize(this.StatusTextKey, this.LocalizationCulture)
          : null;
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        this._atlasFetchStatusBindingContext?.Dispose();
        this._atlasFetchStatusBindingContext = null;
      }
    }

    private void UpdateTextColor()
    {
      // Recomputed from the background on every background change.
      this.TextColor = SnapUtils.ComputeContrastingLuma(this.BackgroundColor);
    }
  }
}
