/*
 * Web image search result that pairs a full image link, read from contentUrl, with its thumbnail
 * link.
 */
namespace Snap.Core.Common
{
	using Newtonsoft.Json;

	public record QuadaDorWebImage(
		[property: JsonProperty("contentUrl")] string ImageUrl,
		[property: JsonProperty("thumbnailUrl")] string ThumbnailUrl);
}
