/*
 * A content tag that has a serialized string form, a type and attributes, and a settable parent
 * path. It can create tag instances through Factory and lists its known parent and child tags.
 */
using System.Collections.Generic;
using Snap.Core.Commands;

namespace Snap.Core.ContentGeneration;

public interface IContentTag
{
    string SerializedTag { get; }
    string TagType { get; }
    List<string> TagAttributes { get; }

    IContentTag ParentPath { get; set; }

    IContentTag Factory(bool bCopySelf);

    IEnumerable<IContentTag> KnownChildrenTags();

    IEnumerable<IContentTag> KnownParentTags();

    IAttributeCollection GetChildIdentifiers(IContentTag childTagType);
}
