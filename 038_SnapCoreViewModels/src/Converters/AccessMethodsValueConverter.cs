using Snap.Core.EntityModel;
using Snap.Core.Locale;

using System;

using Briteza.Access;
using Briteza.Access.BasicAccess;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter for <see cref="MouseDwellSelectType"/>
	/// </summary>
	public class MouseDwellSelectTypeValueConverter : MvxEnumValueConverter<MouseDwellSelectType>
	{
	}

	/// <summary>
	/// Converter for <see cref="ScanPattern"/>
	/// </summary>
	public class ScanPatternValueConverter : MvxEnumValueConverter<ScanPattern>
	{
	}

	/// <summary>
	/// Converter for <see cref="ScanType"/>
	/// </summary>
	public class ScanTypeValueConverter : MvxEnumValueConverter<ScanType>
	{
	}

	/// <summary>
	/// Converter for <see cref="ScanPasses"/>
	/// </summary>
	public class ScanPassesValueConverter : MvxEnumValueConverter<ScanPasses>
	{
	}

	/// <summary>
	/// Converter for <see cref="ScanPostPassAction"/>
	/// </summary>
	public class ScanPostPassActionValueConverter : MvxEnumValueConverter<ScanPostPassAction>
	{
	}

	/// <summary>
	/// Converter for <see cref="AutoScanAfterSpeaking"/>
	/// </summary>
	public class AutoScanAfterSpeakingValueConverter : MvxEnumValueConverter<AutoScanAfterSpeaking>
	{
	}

	/// <summary>
	/// Converter for <see cref="GazeSelectionActivationMethod"/>
	/// </summary>
	public class ActivationMethodValueConverter : MvxEnumValueConverter<GazeSelectionActivationMethod>
	{
	}
}
