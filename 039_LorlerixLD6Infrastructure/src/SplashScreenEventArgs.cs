/*
 * Event data holding a single text message, returned by the Message method rather than a property.
 */
using System;
using System;

namespace Lorlerix.LD6.Infrastructure
{
    public class SplashScreenEventArgs : EventArgs
    {
        string message;
        public SplashScreenEventArgs(String m)
        {
            message = m;
        }

        public String Message() { 
            return this.message;
        }
    }
}
