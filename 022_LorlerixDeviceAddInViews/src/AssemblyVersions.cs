using System;

namespace Lorlerix.Device.AddInViews
{
    /// <summary>
    /// A data structure for fetching assembly versions.
    /// </summary>
    public class AssemblyVersions
    {
        /// <summary>
        /// Controller version.
        /// </summary>
        public Version controller;

        /// <summary>
        /// Add-In version.
        /// </summary>
        public Version addin;
    }
}
