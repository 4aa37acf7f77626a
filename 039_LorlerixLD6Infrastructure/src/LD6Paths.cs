namespace Lorlerix.LD6.Infrastructure
{
    /// <summary>
    /// Folders of the LD6 configuration. Kept apart from DeviceManager, so that the configuration
    /// classes can use them without loading the add-in (WPF) types DeviceManager holds.
    /// </summary>
    public static class LD6Paths
    {
        private static string mmiConfigPath = "d:\\Lorlerix\\mmi";

        /// <summary>
        /// The folder of the MMI configuration files; DeviceManager takes it when first used.
        /// </summary>
        public static string MMIConfigPath
        {
            get { return mmiConfigPath; }
            set { mmiConfigPath = value; }
        }
    }
}
