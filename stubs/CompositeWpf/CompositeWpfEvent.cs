// Stand-in for the composite application library's WPF event: written from its callers in 003
// (WheelSelectionChangedEvent, InitialPageView.xaml.cs), only the members they use.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Wpf.Events
{
    /// <summary>
    /// An event with a payload: Publish calls every subscriber, on the publisher's thread.
    /// </summary>
    public class CompositeWpfEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (subscribers)
                subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers)
                current = subscribers.ToArray();
            foreach (Action<TPayload> action in current)
                action(payload);
        }
    }
}
