// Fixed-point multiplier that a FixedPointBiQuad keeps for its number format.

namespace FilterTools {
	/// <summary>
	/// The multiplier format of a fixed-point biquad: its width, fractional width and sign.
	/// </summary>
	public class FixedPointMultiplier {
		int bits;
		int fractionalBits;
		bool signed;

		/// <summary>
		/// Initializes a new <see cref="FixedPointMultiplier"/> class.
		/// </summary>
		/// <param name="bits"> Bit Width of the operands</param>
		/// <param name="fractionalBits"> Number of bits representing digits after binary point</param>
		/// <param name="signed"> Whether the operands are signed</param>
		public FixedPointMultiplier(int bits, int fractionalBits, bool signed) {
			this.bits = bits;
			this.fractionalBits = fractionalBits;
			this.signed = signed;
		}
	}
}
