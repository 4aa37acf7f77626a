using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// Makes the driver for control type "SEPTENTRIO". The controller that takes the driver
    /// connects it with its own settings.
    /// </summary>
    public class Factory : ILBandFactory
    {
        public const string ControlType = "SEPTENTRIO";

        public event FactoryCompletionHandler CreationComplete;

        public string Name
        {
            get { return ControlType; }
        }

        public void Create()
        {
            FactoryCompletionHandler handler = CreationComplete;
            if (handler != null)
                handler(this, new LBandFactoryResult(new LBR1Driver()));
        }
    }
}
