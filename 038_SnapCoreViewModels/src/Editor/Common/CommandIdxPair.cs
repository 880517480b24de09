/*
 * Pairs a command view model with an old and a new list position, so a caller can record where a
 * command was and where it goes; all three values are fixed once built.
 */
using Snap.Core.ViewModels.Editor.Common.Command;

namespace Snap.Core.ViewModels.Editor.Common
{
    public class CommandIdxPair
    {
        /// <summary>
        /// With one index, old and new are the same: idx 3 gives OldIdx 3 and NewIdx 3.
        /// </summary>
        public CommandIdxPair(CommandViewModel commandViewModel, int idx)
        {
            CommandViewModel = commandViewModel;
            NewIdx = idx;
            OldIdx = idx;
        }

        public CommandIdxPair(CommandViewModel commandViewModel, int fromIdx, int toIdx)
        {
            CommandViewModel = commandViewModel;
            NewIdx = toIdx;
            OldIdx = fromIdx;
        }

        public CommandViewModel CommandViewModel { get; private set; }

        public int NewIdx { get; private set; }

        public int OldIdx { get; private set; }
    }
}
