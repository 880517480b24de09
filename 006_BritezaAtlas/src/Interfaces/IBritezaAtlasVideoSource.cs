/*
 * Wraps the Uri of a video. The commander's PlayerSource fills it with an absolute path to an
 * exported temp file.
 */
using System;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasVideoSource
	{
		Uri VideoUri { get; }
	}
}
