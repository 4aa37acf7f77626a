using System.Collections.Generic;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// Module details of a receiver that also reports its model and the models it may be
    /// switched to.
    /// </summary>
    public interface IOemSixModuleInformation : IModuleInformation
    {
        string Model { get; set; }
        List<string> ValidModels { get; set; }
    }

    public class OemSixModuleInformation : ModuleInformation, IOemSixModuleInformation
    {
        public OemSixModuleInformation()
        {
            Model = string.Empty;
            ValidModels = new List<string>();
        }

        public string Model { get; set; }
        public List<string> ValidModels { get; set; }
    }
}
