using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Briteza.Shared;

namespace Snap.Core.ContentGeneration;

/// <summary>
/// This interface describes public model information from which
/// we can build our own content.
///
/// We want this interface to be independent of Content object dependence
/// </summary>
public interface IContentNode<out TContent>
{
    string Label { get; set; }
    string SpeakText { get; set; }
    string Category { get; set; }

    int SymbolId { get; set; }
    int DataSourceId { get; set; }

    bool HasImage { get; }

    IContentTag ContentTag { get; set; }

    IBritezaImage Image { get; set; }
    // Node navigation information
    IContentTree<TContent> NodeContents { get; }
    /// <summary>
    /// ParentNode and NodeContents use TContent only as output, as the out modifier requires.
    /// IContentTree is covariant too, which lets it appear here.
    /// </summary>
    IContentNode<TContent> ParentNode { get; }
    string CultureCode { get; }

    /// <summary>
    /// Retrieves attribute content that is a child, of a certain type
    /// </summary>
    /// <param name="desiredTag"></param>
    /// <returns></returns>
    IEnumerable<TContent> GetSubElements(IContentTag desiredTag);
}

/// <summary>
/// This interface is not covariant, because GetParent and GetChildren take
/// IContentNode&lt;TContent&gt; as input.
/// </summary>
public interface IContentProvider<TContent>
{
    IContentNode<TContent> RootNode { get; }
    string CultureCode { get; }
    bool DebugBool { get; }

    IContentNode<TContent> GetParent(IContentNode<TContent> node);
    IEnumerable<IContentNode<TContent>> GetChildren(IContentNode<TContent> parentNode, IContentTag desiredTag, string cultureCode);

    // Return new instances of objects to populate
    void PopulateFirstThenFromNode(IContentNode<TContent> node, CommandSequence parentCommandSequence,
                                   out Snap.Core.Commands.FirstThen firstThen);
    void PopulateMiniScheduleFromNode(IContentNode<TContent> node, CommandSequence parentCommandSequence,
                                      out Snap.Core.Commands.MiniSchedule miniSchedule);
    void PopulateScriptFromNode(IContentNode<TContent> node, CommandSequence parentCommandSequence,
                                out Snap.Core.Commands.Script script);
    /// <summary>
    /// Social narratives fill the same Script type as PopulateScriptFromNode, but through their own
    /// method.
    /// </summary>
    void PopulateSocialNarrativeFromNode(IContentNode<TContent> node, CommandSequence parentCommandSequence,
                                         out Snap.Core.Commands.Script script);
    IContentNode<TContent> FactoryNodeFromId(IContentTag tag, int id, string cultureCode);
    /// <summary>
    /// T is constrained to TContent, so a node of a narrower content type comes back typed as that
    /// same T.
    /// </summary>
    IContentNode<T> RequeryNodeContents<T>(IContentNode<T> node, string cultureCode)
        where T : TContent;
}
