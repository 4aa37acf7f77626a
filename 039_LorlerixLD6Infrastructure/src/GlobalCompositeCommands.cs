namespace Lorlerix.LD6.Infrastructure
{
    /// <summary>
    /// Contains the definition of composite commands which can be called by any of the module for an LD6 device.
    /// </summary>
    public class GlobalCompositeCommands
    {
    }
}
