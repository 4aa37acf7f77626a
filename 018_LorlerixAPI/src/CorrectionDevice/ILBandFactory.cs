using System.Windows.Forms;
using Lorlerix.API;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Handles the create event for an LBand Controller
    /// </summary>
    /// <param name="factory">The factory that completed</param>
    /// <param name="result">The creation result</param>
    public delegate void FactoryCompletionHandler(ILBandFactory factory, LBandFactoryResult result);
    /// <summary>
    /// Provides facility for creating a 'default' LBand manager (<see cref="ILBandController"/>) for a specified device
    /// </summary>
    public interface ILBandFactory
    {
        /// <summary>
        /// Indicates the creation of the manager is complete.
        /// </summary>
        event FactoryCompletionHandler CreationComplete;

        /// <summary>
        /// Gets the name of the create device
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Starts creation of the manager.
        /// </summary>
        void Create();
    }
}
