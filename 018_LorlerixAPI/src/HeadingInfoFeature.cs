/*
 * A position feature carrying a HeadingInfo value under the fixed id 110 and the "Heading
 * Information" description. It can be built empty, from a value, or as a copy of another feature.
 */
namespace Lorlerix.API
{
    public class HeadingInfoFeature :
        RegularPositionFeature<HeadingInfo>
    {
        public const int HEADINGINFO_ID = 110;
        public const string HEADINGINFO_DESC = "Heading Information";

        public HeadingInfoFeature()
            : base(HEADINGINFO_ID, HEADINGINFO_DESC)
        {
        }
        public HeadingInfoFeature(HeadingInfo hi)
            : base(HEADINGINFO_ID, HEADINGINFO_DESC)
        {
            this.SetValue(hi);
        }
        public HeadingInfoFeature(HeadingInfoFeature fix)
            : base(HEADINGINFO_ID, HEADINGINFO_DESC, fix)
        {
        }
        public override IPositionFeature CreateDefault()
        {
            return new HeadingInfoFeature();
        }
        /// <summary>
        /// Copies through the copying constructor, which hands this instance to the base class.
        /// CreateDefault instead returns a new empty feature.
        /// </summary>
        public override IPositionFeature Clone()
        {
            return new HeadingInfoFeature(this);
        }
    }
}
