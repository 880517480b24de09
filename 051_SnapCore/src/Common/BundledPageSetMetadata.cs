/*
 * Records for reading a JSON image search response with Newtonsoft.Json; the result nests a list
 * of images and an info record.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Snap.Core.Common
{
    /// <summary>
    /// The JSON key "market" fills IsoLanguageCode, and "images" fills Results.
    /// </summary>
    public record QuadaDorWebImageSearchResult
    (
        [JsonProperty("images")] IReadOnlyList<QuadaDorWebImage> Results,
        [JsonProperty("totalEstimatedMatches")] long TotalEstimatedMatches,
        [JsonProperty("nextOffset")] int NextOffset,
        [JsonProperty("currentOffset")] int CurrentOffset,
        [JsonProperty("market")] string IsoLanguageCode,
        [JsonProperty("type")] string Type,
        [JsonProperty("info")] ImageSearchApiInfo Info
    );

    /// <summary>
    /// The property: target puts each JSON name on the generated property rather than the
    /// constructor parameter.
    /// </summary>
    public record ImageSearchApiInfo
    (
        [property: JsonProperty("version")] int Version,
        [property: JsonProperty("name")] string Name,
        [property: JsonProperty("policiesLink")] string PoliciesLink
    );
}
