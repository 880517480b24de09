/*
 * Caches MvvmCross commands by name, so a command property returns the same instance on every
 * read. The CallerMemberName overloads use the calling member's name as the key. Each overload
 * forwards to a named overload, which creates the command only when the key is missing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Common
{
    public class CommandDictionary : Dictionary<string, IMvxCommand>
    {
        public IMvxCommand Get(Action execute, [CallerMemberName] string cmdName = "")
        {
            return Get(cmdName, execute, null);
        }

        public IMvxCommand Get(Action execute, Func<bool> canExecute, [CallerMemberName] string cmdName = "")
        {
            return Get(cmdName, execute, canExecute);
        }
		
        public IMvxCommand Get(string cmdName, Action execute, Func<bool> canExecute)
        {
            // The first call for a name fixes the command, and delegates passed on later calls
            // with that name are ignored. A generic and a non-generic request that share a name
            // both return whichever command was stored first.
            if (!ContainsKey(cmdName))
            {
                this[cmdName] = new MvxCommand(execute, canExecute);
            }
            return this[cmdName];
        }

        public IMvxCommand Get<T>(Action<T> execute, [CallerMemberName] string cmdName = "")
        {
            return Get(cmdName, execute, null);
        }

        public IMvxCommand Get<T>(Action<T> execute, Func<T, bool> canExecute, [CallerMemberName] string cmdName = "")
        {
            return Get(cmdName, execute, canExecute);
        }


        public IMvxCommand Get<T>(string cmdName, Action<T> execute, Func<T, bool> canExecute)
        {
            if (!ContainsKey(cmdName))
            {
                // Same lookup as above, but it creates an MvxCommand<T> whose delegates receive
                // the command parameter.
                this[cmdName] = new MvxCommand<T>(execute, canExecute);
            }
            return this[cmdName];
        }
    }
}
