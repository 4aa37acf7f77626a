using System;


namespace IXMETRA.AppDefn
{
	/// <summary>
	/// Provides an EventHandler that relays the fired
    /// event to the owner party that is event-aware.
	/// </summary>
	public class EventRemoter : MarshalByRefObject
	{
		private EventHandler fire;
        private EventHandler toFire;
        
		public EventRemoter()
		{
			// Fire always returns this same delegate, so a caller can subscribe it once and Set
			// can change the target later.
			fire = new EventHandler(OnFire);
		}

		public EventRemoter(EventHandler handler)
		{
			fire = new EventHandler(OnFire);
			Set(handler);
		}
        
        public void OnFire(object sender, EventArgs args)
        {
        	// Before Set is called, or after Set(null), a fired event is dropped.
        	if(toFire != null)
    		{
        		toFire(sender, args);
    		}
        }
        
		public void Set(EventHandler handler)
		{
			toFire = handler;
		}
        
		public EventHandler Fire
		{
			get
			{
				return fire;
			}
		}
	}
}
