/*
 * Turns GazeCalibrationNumberOfPoints values into display strings for the settings view.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access;

public class GazeCalibrationNumberOfPointsValueConverter : MvxEnumValueConverter<GazeCalibrationNumberOfPoints>
{
}
