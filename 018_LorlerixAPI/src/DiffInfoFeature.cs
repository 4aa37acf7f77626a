/*
 * Wraps a DiffInfo value as position feature 108, with constructors for an empty feature, one
 * holding a given value, and a copy of another feature; CreateDefault and Clone build new
 * instances through the first and third.
 */
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    /// <summary>
    /// Position feature with id 108 that carries the differential corrections used by the fix.
    /// </summary>
    public class DiffInfoFeature : RegularPositionFeature<DiffInfo>
    {
        public const int DIFFINFO_ID = 108;
        public const string DIFFINFO_DESC = "Differential Information";

        public DiffInfoFeature() : base(DIFFINFO_ID, DIFFINFO_DESC) { }
        public DiffInfoFeature(DiffInfo diffInfo) : base(DIFFINFO_ID, DIFFINFO_DESC) { SetValue(diffInfo); }
        public DiffInfoFeature(DiffInfoFeature feature) : base(DIFFINFO_ID, DIFFINFO_DESC, feature) { }

        public override IPositionFeature CreateDefault() { return new DiffInfoFeature(); }
        public override IPositionFeature Clone() { return new DiffInfoFeature(this); }
    }
}
