using System;
using Microsoft.Practices.Composite.Events;
using Lorlerix.LD6.Infrastructure;
using System.Reflection;

namespace Lorlerix.Device.LD6
{
    public class LD6
   {
       /// <summary>
       /// Created on first use of the type. Its constructor also writes the version into
       /// Settings.App.
       /// </summary>
       private static LD6 instance = new LD6();

       private EventAggregator eventAggregator;

       public EventAggregator EventAggregator
       {
         get { return this.eventAggregator; }
         set { this.eventAggregator = value; }
       }

       public static LD6 Instance
       {
           get { return instance; }
       }

       /// <summary>
       /// Constructor for LD6.
       /// </summary>
       public LD6()
       {
            eventAggregator = new EventAggregator();
            Settings.App.SoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
       }

   }
}
