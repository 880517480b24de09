/*
 * Transient page showing one library activity: it hides the message bar, takes its language from
 * the language model and builds an AtlasActivityModel with UsesCachePlayer set to true.
 */
using Snap.Core.Ioc;
using Briteza.LanguageModel.Core;

namespace Snap.Core.EntityModel.Atlas;

public class AtlasLibraryActivityPage:TransientPage
{
    private AtlasLibraryActivityPage(IPageSet pageSet, ILanguageModel languageModel, long activityId) : base(pageSet, PageType.AtlasActivity)
    {
        MessageBarVisible = false;
        Language = languageModel.Name;
        Model = new AtlasActivityModel(pageSet.User, languageModel, activityId, true);
    }

    public AtlasActivityModel Model { get; }

    /// <summary>
    /// The public way to create this page, since the constructor is private.
    /// </summary>
    public static AtlasLibraryActivityPage Factory(IPageSet pageSet, long activityId, ILanguageModel languageModel)
    {
        return new AtlasLibraryActivityPage(pageSet, languageModel, activityId);
    }
}
