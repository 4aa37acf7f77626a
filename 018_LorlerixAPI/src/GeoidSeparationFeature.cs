/*
 * Wraps a GeoidSeparation value as a regular position feature with a fixed ID and description.
 */
namespace Lorlerix.API
{
    public class GeoidSeparationFeature : RegularPositionFeature<GeoidSeparation>
    {
        public const int GEOIDSEPARATION_ID = 0x0000006F;
        public const string GEOIDSEPARATION_DESC = "Geoid Separation";

        public GeoidSeparationFeature()
            : base(GEOIDSEPARATION_ID, GEOIDSEPARATION_DESC)
        {
        }

        public GeoidSeparationFeature(GeoidSeparation gs)
            : base(GEOIDSEPARATION_ID, GEOIDSEPARATION_DESC)
        {
            SetValue(gs);
        }

        /// <summary>
        /// Hands the source feature to the base constructor along with the same ID and description.
        /// </summary>
        public GeoidSeparationFeature(GeoidSeparationFeature feature)
            : base(GEOIDSEPARATION_ID, GEOIDSEPARATION_DESC, feature)
        { }
    }
}
