namespace Briteza.Atlas.Interfaces
{
	/// <summary>
	/// The surface a renderer draws the player onto. Each renderer brings its own kind and casts
	/// it back in Draw.
	/// </summary>
	public interface IBritezaAtlasDC
	{
	}
}
