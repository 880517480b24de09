/*
 * Declares the delegate type for showing an alert dialog.
 */
using Briteza.Access;
using Briteza.LanguageModel.Core;
using Briteza.SymbolColoring.Interfaces;

using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.LanguageModel;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.Services;
using Snap.Core.EntityModel.BehaviorSupports;
using Snap.Core.Sync;

using Snap.Core.EntityModel;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.DataModel.SearchEngine;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Takes title and message keys rather than display text, and returns a Task&lt;bool&gt; the
    /// caller awaits for the answer.
    /// </summary>
    public delegate System.Threading.Tasks.Task<bool> AlertDialogFunc(string titleKey, string messageKey);
}
