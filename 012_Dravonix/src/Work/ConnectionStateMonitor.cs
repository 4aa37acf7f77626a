namespace Dravonix.Work
{
   // monitors connection changes, which is debounced from parameter writes when set
   internal class ConnectionStateMonitor
   {
      #region Construction
      public ConnectionStateMonitor()
      {
         Reset();
      }

      public void Reset()
      {
         hasSetParam = false;
         paramSetTimeMS = 0.0;
         stateChanged = false;
      }
      #endregion

      #region Methods
      public bool CheckForChange()
      {      
         bool acceptChange = false;

         // once 1 second has expired, accept the connection change. Doing it this way allows the connection change
         // to complete, which makes downstream logic smoother.
         if (hasSetParam)
         {
            // Calling SetParam again restarts this window, so back-to-back writes keep postponing
            // the report until a full second passes after the last one.
            double delay = IXMETRA.Timer.AgeMS - paramSetTimeMS;
            if (delay > 1000)
            {
               // The window closes even with no change, so later changes are reported immediately.
               hasSetParam = false;
               
               // after timer has expired, check and see if anything has happened since we set the param. If so, accept the change.
               if (stateChanged)
               {                     
                  acceptChange = true;
                  // Several changes within one window collapse into a single accepted change.
                  stateChanged = false;
               }
            }
         }

         return acceptChange;
      }

      // call this from the connection changed callback
      public bool OnConnectionChanged()
      {         
         // if we have set a parameter, postpone the change
         if (hasSetParam)
         {
            stateChanged = true;
            // True tells the caller to ignore this change now; CheckForChange reports it once the
            // window expires.
            return true;
         }

         return false;
      }

      // call this when you set a parameter
      public void SetParam()
      {         
         paramSetTimeMS = IXMETRA.Timer.AgeMS;
         hasSetParam = true;      
      }
      #endregion      

      #region Data
      private bool hasSetParam;
      private double paramSetTimeMS;
      private bool stateChanged;
      #endregion
   }
}
