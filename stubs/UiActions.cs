// Stand-in for the maker's core library (Eonevpn.Core.UiActions), which is not in the repo.
using System;

namespace Eonevpn.Core.UiActions
{
    /// <summary>
    /// What a view model tells its view: an event and the data that goes with it.
    /// </summary>
    public class UiSignal<TEvent, TData> : EventArgs
    {
        public UiSignal(TEvent @event, TData data)
        {
            Event = @event;
            Data = data;
        }

        public TEvent Event { get; }

        public TData Data { get; }
    }
}
