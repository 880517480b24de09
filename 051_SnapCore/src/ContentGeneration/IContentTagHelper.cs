/*
 * Rebuilds a content tag object from its serialized string.
 */
namespace Snap.Core.ContentGeneration; 

public interface IContentTagHelper
{
    IContentTag DeserializeContentTag (string serializedTag);
}
