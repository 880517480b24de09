/*
 * Fills an output page set from a template page set using a content provider, and passes debug
 * strings to a callback.
 */
using System;
using Snap.Core.EntityModel;

namespace Snap.Core.ContentGeneration;

public interface IContentGenerator<TContent>
{
    void GenerateContent(PageSet pageSetTemplate, PageSet pageSetOut, IContentProvider<TContent> provider,
                         System.Action<string> debugAction);
}
