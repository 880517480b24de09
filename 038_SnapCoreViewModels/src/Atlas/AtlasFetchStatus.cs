/*
 * Holds the state of a fetch or download display: a status text key, a progress mode and a
 * percent, each changed only through the setters below. The PropertyChanged library weaves change
 * notification into the class, so bound views see each update.
 */
using PropertyChanged;

namespace Snap.Core.ViewModels.Atlas
{
  [AddINotifyPropertyChangedInterface]
  public class AtlasFetchStatus
  {
    public string StatusTextKey { get; private set; }

    public int DeterminatePercent { get; private set; }

    public FetchStatusType StatusType { get; private set; }

    public void SetTextualStatus(string statusTextKey)
    {
      this.StatusTextKey = statusTextKey;
      this.StatusType = FetchStatusType.Static;
    }

    public void SetIndeterminateStatus(string statusTextKey)
    {
      this.StatusTextKey = statusTextKey;
      this.StatusType = FetchStatusType.Indeterminate;
    }

    public void SetDeterminateStatus(string statusTextKey, int percent = 0)
    {
      this.StatusTextKey = statusTextKey;
      this.DeterminatePercent = percent;
      this.StatusType = FetchStatusType.Determinate;
    }

    /// <summary>
    /// Changes only the percent and keeps the text key and mode as they are.
    /// </summary>
    public void SetDeterminatePercentage(int percent)
    {
      this.DeterminatePercent = percent;
    }
  }
}
