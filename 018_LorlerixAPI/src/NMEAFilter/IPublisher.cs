/*
 * Lets subscribers register and unregister, and passes NMEA message events on to them.
 */
namespace Lorlerix.API.NMEAFilter
{
    public interface IPublisher
    {
        void RegisterSubscriber(ISubscriber subscriber);

        void RemoveSubscriber(ISubscriber subscriber);

        void NotifySubscribers(object sender, NMEAMessageEventHandlerArgs e);
    }
}
