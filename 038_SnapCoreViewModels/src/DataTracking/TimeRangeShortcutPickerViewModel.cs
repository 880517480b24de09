using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;

namespace Snap.Core.ViewModels.DataTracking
{
	/// <summary>
	/// A picker to select <see cref="TimeRangeShortcut"/> enum.
	/// </summary>
	public class TimeRangeShortcutPickerViewModel : ModalEnumPickerViewModel<TimeRangeShortcut>
	{
		/// <summary>
		/// Constructs an instance.
		/// </summary>
		/// <param name="ownerInstance">Instance that owns the selectable value.</param>
		/// <param name="propertyName">Property name on the owner instance that updates for each new selectable value.</param>
		/// <param name="resultAction">The action to take when an OK button is tapped.</param>
		public TimeRangeShortcutPickerViewModel(object ownerInstance, string propertyName, Action<ModalResult> resultAction)
			: base(ownerInstance, propertyName, resultAction)
		{
		}
	}
}
