using System;

namespace PelteMex.Core
{
	/// <summary>
	/// How an image is sized into a requested width and height. Justify centres the fitted image
	/// and only counts together with MaintainAspect; the super-sample levels smooth vector images.
	/// </summary>
	[Flags]
	public enum ImgSizeFlags
	{
		None = 0,
		MaintainAspect = 1,
		Justify = 2,
		SuperSampleLow = 4,
		SuperSampleHigh = 8
	}
}
