/*
 * Wraps a FixInfo value as position feature number 104, which can be created empty, from a value,
 * or copied from another feature through the base class.
 */
#region Using Directives

using IXMETRA;
using IXMETRA.IO;

#endregion

namespace Lorlerix.API {
    public class FixInfoFeature : RegularPositionFeature<FixInfo> {
        public const int FIXINFO_ID = 104;
        public const string FIXINFO_DESC = "Fix Information";

        public FixInfoFeature() : base(FIXINFO_ID, FIXINFO_DESC) { }
        public FixInfoFeature(FixInfo fi) : base(FIXINFO_ID, FIXINFO_DESC) { SetValue(fi); }
        public FixInfoFeature(FixInfoFeature fix) : base(FIXINFO_ID, FIXINFO_DESC, fix) { }

        #region IFeature Members

        /// <summary>
        /// CreateDefault builds an empty instance and Clone goes through the copy constructor, so
        /// both keep the same id and description.
        /// </summary>
        public override IPositionFeature CreateDefault() { return new FixInfoFeature(); }
        public override IPositionFeature Clone() { return new FixInfoFeature(this); }

        #endregion
    }
}
