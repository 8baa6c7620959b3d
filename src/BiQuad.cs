// Floating-point biquad section that FixedPointBiQuad turns into fixed point.

using System;

namespace FilterTools {
	/// <summary>
	/// A biquad transfer function (b0 + b1 z^-1 + b2 z^-2) / (a0 + a1 z^-1 + a2 z^-2) with an
	/// input gain, cascaded through Child into higher order transfer functions.
	/// </summary>
	public class BiQuad {
		double[] coeffs;

		/// <summary>
		/// Input gain, 1 unless set.
		/// </summary>
		public double Scale { get; set; } = 1;

		/// <summary>
		/// Next section of the cascade, null at the end.
		/// </summary>
		public BiQuad Child { get; set; }

		/// <summary>
		/// Initializes a new <see cref="BiQuad"/> class from its six real coefficients.
		/// </summary>
		public BiQuad(double b0, double b1, double b2, double a0, double a1, double a2) {
			coeffs = new double[] { b0, b1, b2, a0, a1, a2 };
		}

		/// <summary>
		/// Returns b0, b1, b2, a0, a1 and a2 as signed integers where the full bits-wide word
		/// stands for range, so each coefficient c becomes c * 2^(bits-1) / range rounded.
		/// </summary>
		/// <param name="bits"> Bit Width of the word</param>
		/// <param name="range"> Real value of the full signed word</param>
		public long[] Quantize(int bits, double range) {
			double unit = Math.Pow(2, bits - 1) / range;
			long[] quantized = new long[coeffs.Length];
			for (int i = 0; i < coeffs.Length; ++i)
				quantized[i] = (long)Math.Round(coeffs[i] * unit);
			return quantized;
		}
	}
}
