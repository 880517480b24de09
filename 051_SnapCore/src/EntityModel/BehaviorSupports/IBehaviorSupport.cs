/*
 * Defines a behavior support by the single ILanguageModel it exposes;
 * IPageSet.ActiveBehaviorSupport holds one.
 */
using SQLiteNetExtensions.Attributes;
using Snap.Core.Commands;
using Snap.Core.ContentGeneration.Impl;
using Briteza.LanguageModel.Core;

namespace Snap.Core.EntityModel.BehaviorSupports
{
    public interface IBehaviorSupport
    {
        ILanguageModel LanguageModel { get; }
    }
}
