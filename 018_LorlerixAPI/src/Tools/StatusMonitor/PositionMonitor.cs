/*
 * Feeds TimedEventMonitor with each position the attached IObservation reports; the position
 * itself is not inspected.
 */
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.StatusMonitor
{
    public class PositionMonitor : TimedEventMonitor
    {
        private IObservation observation;

        public PositionMonitor() :
            this( null )
        {
        }

        public PositionMonitor( IObservation observation )
        {
            StatusName = "Position monitor";
            this.Observation = observation;
        }

        public IObservation Observation
        {
            get
            {
                return observation;
            }
            set
            {
                // Moves the PositionReceived subscription from the old observation to the new one;
                // null detaches.
                if ( observation != null )
                {
                    observation.PositionReceived -= PositionReceived;
                }
                observation = value;
                if ( observation != null )
                {
                    observation.PositionReceived += PositionReceived;
                }
            }
        }

        public override void Stop()
        {
            // Detaching first means positions reported from here on no longer reach
            // NewInputArrived.
            Observation = null;
            base.Stop();
        }

        private void PositionReceived( IPosition position )
        {
            NewInputArrived();
        }
    }
}
