/*
 * Seven fixed string labels grouped as public constants, so callers can use them by name instead
 * of repeating the literals.
 */
namespace Lorlerix.Device.Algorithms
{
    public class COMSetupIO
    {
        public const string Best = "Best";
        public const string Diagn = "Diagn.";
        public const string Std = "Std";
        public const string Ultra = "Ultra";
        public const string Glo = "dGlo";
        public const string Std2 = "Std²";
        public const string Apex = "Apex";
    }

}
