// Class representing a biquad transfer function that can be cascaded into
// higher order transfer functions.

using System;
using System.Runtime.Serialization;

namespace FilterTools {
	[Serializable]
	public class FixedPointBiQuad : ISerializable {
		/// <summary>
		/// GetSize adds this fixed overhead once per estimate, whatever the channel count.
		/// </summary>
		public const int SizeController = 50000;
		/// <summary>
		/// The previous output.
		/// </summary>
		long z1, z2;

		long scale;
		long[] A, B;

		long mask;
		int bitWidth;
		
		private FixedPointMultiplier multiplier;
		
                public long[] ACoeff { get { return A.Clone() as long[]; } }
                public long[] BCoeff { get { return B.Clone() as long[]; } }
    
		/// <summary>
		/// Child transfer function to be considered causal.
		/// </summary>
		public FixedPointBiQuad Child { get; set; }

		/// <summary>
		/// Set Property: Bitwidth
		/// Get Property: Bitwidth
		/// </summary>
		public int BitWidth { 
			get { 
				return bitWidth; 
			} 
			set {
				bitWidth = value; 
				// Sets mask to the largest positive signed value for the width, e.g. 16 bits gives
				// 2^15 - 1 = 32767; Multiply clamps products to plus or minus this value.
				mask = (long)Math.Pow(2, value - 1) - 1; 
			} }
		
		public int FractionalBitWidth { get; set; }
		
		public int Length { get { return 3 + (Child == null ? 0 : Child.Length); } }
		
		/// <summary>
		/// Initializes a new <see cref="FixedPointBiQuad"/> class.
		/// </summary>
		/// <param name="biquad"> The incoming BiQuad</param>
		/// <param name="bits"> Bit Width of Output</param>
		/// <param name="fractionalBits"> Number of bits representing digits after binary point</param>
		public FixedPointBiQuad(BiQuad biquad, int bits, int fractionalBits) {
			// The first three quantized values become the numerator B and the last three the
			// denominator A.
			long[] coeffs = biquad.Quantize(bits, Math.Pow(2, bits - fractionalBits - 1));
			// The real gain becomes fixed point by multiplying by 2^fractionalBits and truncating.
			scale = (long)(biquad.Scale * Math.Pow(2, fractionalBits));
			B = new long[] { coeffs[0], coeffs[1], coeffs[2] };
			A = new long[] { coeffs[3], coeffs[4], coeffs[5] };
			BitWidth = bits;
			FractionalBitWidth = fractionalBits;
			multiplier = new FixedPointMultiplier(bits, fractionalBits, true);
			// Each child is converted recursively with the same widths, so the whole cascade
			// shares one number format.
			if (biquad.Child != null)
				Child = new FixedPointBiQuad(biquad.Child, bits, fractionalBits);
		}

		/// <summary>
		/// Apply the transfer function to a sample.
		/// </summary>
		/// <param name="input">Input sample.</param>
		/// <returns>Output sample.</returns>
		public long GetOutput(long input) {
			// Each stage is a transposed direct-form-II section: h uses the old z2 before z2 is
			// overwritten, and z2 uses the old z1 before z1 is updated. A[0] is not read. The
			// checked sums throw OverflowException if a long overflows.
			long o = Multiply(input, scale);
			long h = checked(Multiply(o, B[0]) + z2);
			z2    =  checked(z1 + Multiply(B[1], o)  - Multiply(A[1], h));
			z1    =  checked(     Multiply(B[2], o)  - Multiply(A[2], h));
			// The output of this stage is the input of the child, so one call runs the whole
			// cascade.
			return Child == null ? h : Child.GetOutput(h);
		}

		private long Multiply(long a, long b) {
			try {
				// The shift restores the fractional format, e.g. with 8 fractional bits 512 * 768
				// = 393216 >> 8 = 1536, which is 2.0 * 3.0 = 6.0.
				long c = checked(a * b) >> FractionalBitWidth;
				if (c > mask) c = mask;
				else if (c < -mask) c = -mask;
				return c;
			} catch (Exception) {
				// When the long product overflows, the result saturates to Int64.MaxValue or
				// Int64.MinValue by sign, not to mask.
				if ((a > 0 && b > 0) || (a < 0 && b < 0))
					return Int64.MaxValue;
				return Int64.MinValue;
			}
		}

		
		public object Clone(bool Children) {
			// MemberwiseClone copies z1 and z2 but shares the A and B arrays and the multiplier.
			// When Children is false, the clone is a single stage with no child.
			FixedPointBiQuad clone = MemberwiseClone() as FixedPointBiQuad;
			if (clone.Child != null && Children)
				clone.Child = Child.Clone() as FixedPointBiQuad;
			else
				clone.Child = null;
			return clone;
		}
		
		/// <summary>
		/// Deep copy operator.
		/// </summary>
		/// <returns>A clone of this biquad.</returns>
		public object Clone() {
			FixedPointBiQuad clone = MemberwiseClone() as FixedPointBiQuad;
			if (Child != null)
				clone.Child = (FixedPointBiQuad)Child.Clone();
			return clone;
		}
		
		public double[,] FrequencyResponse(double start, double stop, double samplerate, int points) {
			double[,] P = null;
			if (Child != null) {
				P = Child.FrequencyResponse(start, stop, samplerate, points);
			}
			// The step divides by points, so the last point falls one step short of stop, e.g.
			// start 10, stop 1000, points 4 gives 10, 31.6, 100 and 316.
			double step = (Math.Log10(stop) - Math.Log10(start)) / points;
			double curr = Math.Log10(start);
			double divisor = Math.Pow(2, FractionalBitWidth);
			double sc = scale / divisor;
			double[] a = new double[] { A[0] / divisor, A[1] / divisor, A[2] / divisor };
			// The coefficients are turned back into reals, and the input scale is folded into the
			// numerator.
			double[] b = new double[] { sc * (B[0] / divisor), sc * (B[1] / divisor), sc * (B[2] / divisor) };
			double[,] Y = new double[2, points];
			for (int i = 0; i < points; ++i) {
				double w = Math.Pow(10, curr) / samplerate * 2 * Math.PI;
				Y[0, i] = Math.Pow(10, curr);
				// The magnitude ratio is written with phi = sin^2(w/2), so it needs only real
				// arithmetic.
				Y[1, i] = Math.Sqrt(square(b[0] + b[1] + b[2]) - (4 * (b[0] * b[1] + 4 * b[0] * b[2] + b[1] * b[2]) * phi(w))
					+ (16 * b[0] * b[2] * square(phi(w)))) / Math.Sqrt(square(a[0] + a[1] + a[2])
					- (4 * (a[0] * a[1] + 4 * a[0] * a[2] + a[1] * a[2]) * phi(w))
					+ (16 * a[0] * a[2] * square(phi(w))));
				// A NaN or zero value is replaced by the previous point's value, or 0 at the first
				// point.
				if (Double.IsNaN(Y[1, i]) || Y[1, i] == 0) Y[1, i] = i > 0 ? Y[1, i - 1] : 0;
				// The child was evaluated on the same grid, so multiplying point by point gives
				// the magnitude of the whole cascade.
				if (P != null)
					Y[1, i] *= P[1, i];
				curr += step;
			}
			return Y;
		}
		
		private double phi(double w) { return square(Math.Sin(w / 2)); }

		private double square(double x) { return x * x; }

		public override string ToString() {
			return "Fixed-Point Biquad";
		}
		
		public void Load(long Value) {
			// Length is three per stage, so a two-stage cascade receives Value six times.
			for (int x = 0; x < Length; ++x) {
				GetOutput(Value);
			}
		}
		
		public int Size {
			get {
				return GetSize(BitWidth, Length / 3, 1);
			}
		}
		
		public int Clock {
			get {
				// Length counts three per stage, so it is divided by three, e.g. two stages give
				// 2 * 10 = 20.
				return GetClock(Length / 3);
			}
		}
		
		public static int GetSize(int BitWidth, int BiquadCount, int channels = 1) {
			int Size = FixedPoint.SizeSignedMultiplier(BitWidth) + FixedPoint.SizeClippedAdder(BitWidth)
				+ ((BitWidth * 2292) - 15552);
			// The RAM term is sized at twice the bit width, with 8 words per biquad, and then
			// halved.
			int Size2 = FixedPoint.SizeSynthesizedRAM(BitWidth*2, 8 * BiquadCount) / 2;
			return (Size + Size2) * channels + SizeController;
		}
		
		public static int GetClock(int BiQuadCount) {
			return BiQuadCount * 10;
		
		}
		
		public FixedPointBiQuad(SerializationInfo oInfo, StreamingContext oContext) {
			// The coefficients, scale, widths and child are restored under the same keys that
			// GetObjectData writes; the state z1, z2 starts from rest.
			A = (long[])oInfo.GetValue("a", typeof(long[]));
			B = (long[])oInfo.GetValue("b", typeof(long[]));
			scale = oInfo.GetInt64("scale");
			BitWidth = oInfo.GetInt32("bits");
			FractionalBitWidth = oInfo.GetInt32("fractionalBits");
			multiplier = new FixedPointMultiplier(BitWidth, FractionalBitWidth, true);
			Child = (FixedPointBiQuad)oInfo.GetValue("child", typeof(FixedPointBiQuad));
		}
		
		void ISerializable.GetObjectData(SerializationInfo oInfo, StreamingContext oContext) {
			oInfo.AddValue("a", A, typeof(long[]));
			oInfo.AddValue("b", B, typeof(long[]));
			oInfo.AddValue("scale", scale);
			oInfo.AddValue("bits", bitWidth);
			oInfo.AddValue("fractionalBits", FractionalBitWidth);
			oInfo.AddValue("child", Child, typeof(FixedPointBiQuad));
		}
	}
}
