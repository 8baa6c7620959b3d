/*
 * Checks that every weighting curve is 0 dB at 1 kHz and that the array and two-row overloads of
 * ApplyWeightingFunction scale amplitudes alike, leaving frequencies unchanged.
 */
using System;
using FilterTools;
using Xunit;

namespace FilterTools.Tests {
	public class WeightingFunctionTests {
		/// <summary>
		/// Converts an amplitude ratio to decibels, so a gain of 0.5 is about -6.02 dB.
		/// </summary>
		static double Decibels(double gain) { return 20 * Math.Log10(gain); }

		[Fact]
		public void EachCurveIsZeroDecibelsAtOneKilohertz() {
			WeightingFunction weighting = new WeightingFunction(WeightingFunction.WeightingType.A);
			foreach (WeightingFunction.WeightingType type in Enum.GetValues<WeightingFunction.WeightingType>()) {
				weighting.Weighting = type;
				Assert.InRange(Decibels(weighting.ApplyWeightingFunction(new[] { 1000.0 }, new[] { 1.0 })[0]), -0.1, 0.1);
			}
		}

		[Fact]
		public void BothOverloadsApplyTheChosenCurve() {
			WeightingFunction weighting = new WeightingFunction(WeightingFunction.WeightingType.A);
			double[,] data = weighting.ApplyWeightingFunction(new double[,] { { 100, 1000 }, { 2, 2 } });
			double[] amplitudes = weighting.ApplyWeightingFunction(new[] { 100.0, 1000.0 }, new[] { 2.0, 2.0 });
			Assert.Equal(100, data[0, 0]);
			// A-weighting is expected near -19.1 dB at 100 Hz; C-weighting below is near -0.3 dB
			// there.
			Assert.Equal(-19.1, Decibels(data[1, 0] / 2), 1);
			Assert.Equal(data[1, 0], amplitudes[0]);
			Assert.Equal(data[1, 1], amplitudes[1]);

			weighting.Weighting = WeightingFunction.WeightingType.C;
			Assert.Equal(-0.3, Decibels(weighting.ApplyWeightingFunction(new[] { 100.0 }, new[] { 1.0 })[0]), 1);
		}
	}
}
