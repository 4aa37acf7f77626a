/*
 * Wraps a CartesianPosition as a position feature with identifier 0x70 and a fixed description,
 * both passed to the RegularPositionFeature base. CreateDefault returns an empty feature, and
 * Clone goes through the copy constructor, which hands the source feature to the base.
 */
using IXMETRA.GNSS;

namespace Lorlerix.API
{
	public class CartesianPositionFeature
		: RegularPositionFeature<CartesianPosition>
	{
		public const int CARTESIANPOSITION_ID = 0x70;
		public const string CARTESIANPOSITION_DESC = "Cartesian Position";

		public CartesianPositionFeature()
			: base(CARTESIANPOSITION_ID, CARTESIANPOSITION_DESC)
		{
		}

        public CartesianPositionFeature(CartesianPosition pos)
            : base(CARTESIANPOSITION_ID, CARTESIANPOSITION_DESC)
        {
            SetValue(pos);
        }

		public CartesianPositionFeature(CartesianPositionFeature posFeature)
			: base(CARTESIANPOSITION_ID, CARTESIANPOSITION_DESC, posFeature)
		{
		}

		public override IPositionFeature CreateDefault()
		{
			return new CartesianPositionFeature();
		}

		public override IPositionFeature Clone()
		{
			return new CartesianPositionFeature(this);
		}
	}
}
