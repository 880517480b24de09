using System;
using System.Collections.Generic;

namespace WinRT
{
    /// <summary>
    /// One native event of a Windows Runtime object. Adding a handler marshals it as a delegate of
    /// the given interface and calls the add slot; removing calls the slot after it with the token
    /// the add returned.
    /// </summary>
    internal sealed class EventSource<TDelegate> where TDelegate : Delegate
    {
        private readonly IObjectReference _obj;
        private readonly int _addHandlerSlot;
        private readonly Guid _delegateIid;
        private readonly List<(TDelegate Handler, long Token)> _registrations = new List<(TDelegate, long)>();

        /// <param name="obj">The object that raises the event.</param>
        /// <param name="addHandlerSlot">Vtable slot of the event's add method; remove is the next slot.</param>
        /// <param name="handlerType">ABI helper type that marshals <typeparamref name="TDelegate"/>.</param>
        /// <param name="delegateIid">Interface identifier of the native delegate.</param>
        public EventSource(IObjectReference obj, int addHandlerSlot, Type handlerType, Guid delegateIid)
        {
            _obj = obj;
            _addHandlerSlot = addHandlerSlot;
            _delegateIid = delegateIid;
            ComWrappersSupport.RegisterHelperType(typeof(TDelegate), handlerType);
        }

        public (Action<TDelegate> add, Action<TDelegate> remove) EventActions => (Subscribe, Unsubscribe);

        private unsafe void Subscribe(TDelegate handler)
        {
            if (handler is null)
            {
                return;
            }

            var marshaler = MarshalDelegate.CreateMarshaler2(handler, _delegateIid, true);
            try
            {
                var thisPtr = _obj.ThisPtr;
                long token;
                var add = (delegate* unmanaged[Stdcall]<IntPtr, IntPtr, long*, int>)(*(void***)thisPtr)[_addHandlerSlot];
                ExceptionHelpers.ThrowExceptionForHR(add(thisPtr, marshaler.GetAbi(), &token));
                lock (_registrations)
                {
                    _registrations.Add((handler, token));
                }
            }
            finally
            {
                marshaler.Dispose();
            }
        }

        /// <summary>
        /// Removes the last registration of <paramref name="handler"/>; a handler never added is
        /// ignored.
        /// </summary>
        private unsafe void Unsubscribe(TDelegate handler)
        {
            long token;
            lock (_registrations)
            {
                var index = _registrations.FindLastIndex(r => r.Handler == handler);
                if (index < 0)
                {
                    return;
                }

                token = _registrations[index].Token;
                _registrations.RemoveAt(index);
            }

            var thisPtr = _obj.ThisPtr;
            var remove = (delegate* unmanaged[Stdcall]<IntPtr, long, int>)(*(void***)thisPtr)[_addHandlerSlot + 1];
            ExceptionHelpers.ThrowExceptionForHR(remove(thisPtr, token));
        }
    }
}
