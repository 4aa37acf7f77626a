/*
 * Walks a module list while skipping every module whose device type is GPM2. The constructor
 * positions the cursor on the first such module, each Increment moves to the next one, and
 * CurrentModule returns null once the end is passed.
 */
using System;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP.Code;
using Lorlerix.LD6.Infrastructure;
using static Lorlerix.LD6.Infrastructure.DataSetConfiguration;
using Lorlerix.Device.TTP;
using Lorlerix.API.Logging;

namespace Lorlerix.LD6.StateMachine
{
    /// <summary>
    /// Iterator over selected modules
    /// </summary>
    class ModuleIterator
    {
        private ModuleList modules;
        private int currentIndex = -1;

        public ModuleIterator(ModuleList modules)
        {
            this.modules = modules;
            // Positions the cursor before first use. For [GPM2, X], index 0 is skipped and
            // CurrentModule starts at X.
            Increment();            
        }

        public void Increment()
        {
            bool found = true;
            // Always advances at least once, then keeps going while the module is GPM2. Past the
            // end it returns, which leaves the index at or beyond Count.
            while (found)
            {
                currentIndex++;
                if (currentIndex >= modules.Count)
                {
                    return;
                }

                found = modules[currentIndex].DeviceType == DeviceType.GPM2;
            }
        }

        public Module CurrentModule
        {
            get
            {
                // An index at or beyond Count means the list is exhausted, so this returns null.
                return currentIndex < modules.Count ? modules[currentIndex] : null;
            }
        }
    }
}
