/*
 * Defines copy-to mode with a replace-or-add option, a read-only state, and SelectCopyTarget,
 * which takes an edit operation, its context key and a grid position.
 */
using System;
using Snap.Core.Common;
using Snap.Core.DataModel;

namespace Snap.Core.EntityModel
{
    public interface ICopyToMode : IDisposable
    {
        CopyToActionsOption CopyToActionsOption { get; set; }

        CopyToState CopyToState { get; }

        Page MessageBar { get; }

        void SelectCopyTarget(IEditOperation op, object opContextKey, GridPosition gridPosition);
    }
}
