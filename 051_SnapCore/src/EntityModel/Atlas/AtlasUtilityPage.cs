/*
 * Wraps an AtlasActivityModel for one activity with UsesCachePlayer set to false, unlike the
 * activity page, which sets it true.
 */
using PropertyChanged;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.EntityModel.Atlas;

[AddINotifyPropertyChangedInterface]
public class AtlasUtilityPage
{
    public AtlasUtilityPage(IUser user, ILanguageModel languageModel, long activityId)
    {
        Model = new AtlasActivityModel(user, languageModel, activityId, false);
    }

    public AtlasActivityModel Model { get; }
}
