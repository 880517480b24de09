/*
 * Caches async commands by name, so a property getter returns the same command object on every
 * read. The two shorter overloads take the name from the calling member.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Common
{
    public class AsyncCommandDictionary : Dictionary<string, IMvxAsyncCommand>
    {
        public IMvxAsyncCommand Get(
            Func<Task> execute,
            [CallerMemberName] string cmdName = "")
        {
            return Get(cmdName, execute, null);
        }

        public IMvxAsyncCommand Get(
            Func<Task> execute,
            Func<bool>? canExecute,
            [CallerMemberName] string cmdName = "")
        {
            return Get(cmdName, execute, canExecute);
        }

        public IMvxAsyncCommand Get(string cmdName, Func<Task> execute, Func<bool>? canExecute)
        {
            // Only the first call for a name creates the command; delegates passed in later calls
            // for that name are ignored.
            if (!ContainsKey(cmdName))
                this[cmdName] = new MvxAsyncCommand(execute, canExecute, false);
            return this[cmdName];
        }
    }
}
