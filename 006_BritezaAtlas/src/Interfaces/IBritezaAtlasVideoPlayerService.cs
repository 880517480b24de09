/*
 * Creates and drives video players keyed by a string id. BritezaAtlasVideoPlayerCommander passes
 * an atom's UniqueId to Factory.
 */
using Briteza.Atlas.Types;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasVideoPlayerService
	{
		IBritezaAtlasVideoPlayer Factory(string id);

		void UpdateBounds(string id, BritezaAtlasRect bounds);

		void Play(string id);

		void PrepareForForeground(object owner);

		void PrepareForBackground();
	}
}
