namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// What an L-band factory made: the driver, or the reason it made none.
    /// </summary>
    public class LBandFactoryResult
    {
        public LBandFactoryResult(ILBandDriver driver)
        {
            Driver = driver;
            Message = "";
        }

        public LBandFactoryResult(string failure)
        {
            Message = failure ?? "";
        }

        public ILBandDriver Driver { get; private set; }

        public bool Succeeded
        {
            get { return Driver != null; }
        }

        public string Message { get; private set; }
    }
}
