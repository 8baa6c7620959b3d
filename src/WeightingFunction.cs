/*
 * Scales spectrum amplitudes by a gain that depends on frequency. Setting Weighting picks one of
 * four closed-form gain curves and stores it as a delegate. Both ApplyWeightingFunction overloads
 * call that delegate at each frequency and multiply the result into the amplitude. The constructor
 * sets Weighting, so a curve is chosen before any apply call.
 */
using System;

namespace FilterTools {
	public class WeightingFunction {
		public enum WeightingType : int { A, B, C, D };
		protected delegate double dFunction(double f);
		public WeightingFunction(WeightingType type) {
			Weighting = type;
		}
		protected dFunction evalFunction;
		protected double beta = 5;
		protected WeightingType window;
		/// <summary>
		/// f is indexed in step with amplitude, so it needs at least amplitude.Length entries; each
		/// output is amplitude times linear gain, with no decibel conversion.
		/// </summary>
		public double[] ApplyWeightingFunction(double[] f, double[] amplitude) {
			double[] weighted = new double[amplitude.Length];

			for (int i = 0; i < amplitude.Length; i++) {
				weighted[i] = amplitude[i] * evalFunction(f[i]);
			}

			return weighted;
		}

		/// <summary>
		/// Row 0 holds frequencies and row 1 amplitudes; data.Length counts every element, so a
		/// 2x512 array gives 1024 / 2 = 512 columns, and the frequencies are copied through
		/// unchanged.
		/// </summary>
		public double[,] ApplyWeightingFunction(double[,] data) {
			double[,] output = new double[2, data.Length / 2];

			for (int i = 0; i < data.Length / 2; i++) {
				output[0, i] = data[0, i];
				output[1, i] = data[1, i] * evalFunction(data[0, i]);
			}

			return output;
		}


		public WeightingType Weighting {
			get {
				return window;
			}
			set {
				window = value;

				switch (window) {
					case WeightingType.A:
						evalFunction = f => 1.8737845832208002e8 * Math.Pow(f, 4) / ((f * f + 424.36000000000007) * Math.Sqrt((f * f + 11599.29) * (f * f + 544496.4099999999)) * (f * f + 1.4884e8));
						break;
					case WeightingType.B:
						evalFunction = f => 1.517817868784e8 * Math.Pow(f, 3) / ((f * f + 424.36000000000007) * Math.Sqrt(f * f + 25122.25) * (f * f + 1.4884e8));
						break;
					case WeightingType.C:
						evalFunction = f => 1.4987170961396003e8 * f * f / ((f * f + 424.36000000000007) * (f * f + 1.4884e8));
						break;
					case WeightingType.D:
						// The D curve multiplies f by the square root of a rational term A over
						// two further quadratic factors.
						evalFunction = f => {
							double A = (Math.Pow(1.03791848e6 - f * f, 2) + 1.08076816e6 * f * f) / (Math.Pow(9.837328e6 - f * f, 2) + 11723776 * f * f);
							return f / 6.8966888496476E-5 * Math.Sqrt(A / ((f * f + 79919.29) * (f * f + 1345600)));
						};
						break;
				}
			}
		}
	}
}
