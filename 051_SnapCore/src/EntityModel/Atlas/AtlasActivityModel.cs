/*
 * Holds a user, a language model and an activity id, and loads that library activity on request
 * through the shared AtlasLibrary wrapper. Activity is set only by a successful FetchActivity, so
 * it stays null until one completes. The PropertyChanged weaving attribute raises change
 * notifications, so bound views see Activity once it arrives.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PropertyChanged;
using Snap.Core.Atlas;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.EntityModel.Atlas;

/// <summary>
/// A model containing details of an AtlasLibrary Activity
/// </summary>
[AddINotifyPropertyChangedInterface]
public class AtlasActivityModel
{
    private readonly long _activityId;
    private readonly AtlasLibrary _atlasLibrary;

    public AtlasActivityModel(IUser user, ILanguageModel languageModel, long activityId, bool usesCachePlayer)
    {
        User = user;
        LanguageModel = languageModel;
        UsesCachePlayer = usesCachePlayer;
        _activityId = activityId;
        _atlasLibrary = CoreIoc.Provider.Resolve<AtlasLibrary>();
    }

    public IUser User { get; }
    public ILanguageModel LanguageModel { get; }

    public IAtlasLibraryActivity Activity { get; private set; }

    public bool UsesCachePlayer { get; }

    public async Task<BritezaError> FetchActivity(Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken ct = default)
    {
        // The service call runs inside TryAtlasOperation, whose result carries Success, Error and
        // Value that decide the outcome below.
        var result = await _atlasLibrary.TryAtlasOperation(() => User.AtlasLibraryService.FetchActivity(_activityId, fetchStateCallback, ct));
        if (!result.Success)
        {
            // On failure Activity keeps its previous value and the error goes back to the caller;
            // a null return means success.
            return result.Error;
        }

        Activity = result.Value;
        return null;
    }
}
