// Example: a two-stage low-pass cascade in 24-bit fixed point with 16 fractional bits.

using System;
using FilterTools;

namespace FilterTools.Example {
	class Program {
		static void Main() {
			BiQuad cascade = new BiQuad(0.25, 0.5, 0.25, 1, -0.5, 0.25);
			cascade.Child = new BiQuad(0.5, 0.5, 0, 1, -0.5, 0);
			FixedPointBiQuad filter = new FixedPointBiQuad(cascade, 24, 16);

			// A unit step: the output settles at the DC gain, 4/3 * 2 = 2.67.
			long one = 1 << filter.FractionalBitWidth;
			for (int i = 0; i < 8; ++i)
				Console.WriteLine("y[{0}] = {1:F4}", i, filter.GetOutput(one) / (double)one);

			double[,] response = filter.FrequencyResponse(10, 20000, 48000, 4);
			double[,] weighted = new WeightingFunction(WeightingFunction.WeightingType.A).ApplyWeightingFunction(response);
			for (int i = 0; i < response.GetLength(1); ++i)
				Console.WriteLine("{0,8:F1} Hz: {1:F4}, A-weighted {2:F4}", response[0, i], response[1, i], weighted[1, i]);

			Console.WriteLine("Size: {0}, Clock: {1}", filter.Size, filter.Clock);
		}
	}
}
