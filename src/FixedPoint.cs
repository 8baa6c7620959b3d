// Hardware size estimates for the parts of a fixed-point biquad.

namespace FilterTools {
	/// <summary>
	/// Size estimates in transistors, the unit of FixedPointBiQuad.GetSize, counted from the
	/// cells that each part is built of.
	/// </summary>
	public static class FixedPoint {
		/// <summary>
		/// Transistors in a two-input AND gate.
		/// </summary>
		public const int AndGate = 6;
		/// <summary>
		/// Transistors in a one-bit full adder.
		/// </summary>
		public const int FullAdder = 28;
		/// <summary>
		/// Transistors in a one-bit two-to-one multiplexer.
		/// </summary>
		public const int Multiplexer = 12;
		/// <summary>
		/// Transistors in a D flip-flop.
		/// </summary>
		public const int FlipFlop = 24;

		/// <summary>
		/// A signed array multiplier: one partial product gate and one full adder for each pair
		/// of operand bits.
		/// </summary>
		public static int SizeSignedMultiplier(int width) {
			return width * width * (AndGate + FullAdder);
		}

		/// <summary>
		/// A ripple adder whose output is clipped: one full adder and one multiplexer a bit.
		/// </summary>
		public static int SizeClippedAdder(int width) {
			return width * (FullAdder + Multiplexer);
		}

		/// <summary>
		/// A RAM synthesized from flip-flops: one flip-flop a stored bit, and a tree of
		/// depth - 1 multiplexers a bit of width to read a word.
		/// </summary>
		public static int SizeSynthesizedRAM(int width, int depth) {
			return width * depth * FlipFlop + width * (depth - 1) * Multiplexer;
		}
	}
}
