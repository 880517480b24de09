/*
 * Holds a process-wide, settable user interface layout direction.
 */
namespace Snap.Core.Common
{
  public static class SnapLayoutHelper
  {
    public static UserInterfaceLayoutDirection UserInterfaceLayoutDirection { get; set; }
  }
}
