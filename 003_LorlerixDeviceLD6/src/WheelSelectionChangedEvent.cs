/*
 * Event type carrying a TextWheelItem payload, published and subscribed through a Composite event
 * aggregator.
 */
using Microsoft.Practices.Composite.Wpf.Events;
using Lorlerix.LD6.Infrastructure;
//
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.Device.LD6
{
    public class WheelSelectionChangedEvent : CompositeWpfEvent<TextWheelItem>
    {
        public WheelSelectionChangedEvent()
        {
        }
    }
}
