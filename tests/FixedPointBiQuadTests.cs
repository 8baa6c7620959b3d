/*
 * Checks FixedPointBiQuad by its outputs: coefficient conversion per stage, settling, saturation,
 * overflow, Load, frequency response, size estimates, cloning and serialization. Most tests build
 * the two-stage cascade from Cascade, feed it values scaled by One through GetOutput, and compare
 * with the real value the cascade should reach.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using FilterTools;
using Xunit;

namespace FilterTools.Tests {
	public class FixedPointBiQuadTests {
		/// <summary>
		/// Two stages with DC gains 4/3 and 2, in 24 bits with 16 fractional bits.
		/// </summary>
		static FixedPointBiQuad Cascade() {
			BiQuad cascade = new BiQuad(0.25, 0.5, 0.25, 1, -0.5, 0.25);
			cascade.Child = new BiQuad(0.5, 0.5, 0, 1, -0.5, 0);
			return new FixedPointBiQuad(cascade, 24, 16);
		}

		/// <summary>
		/// 2^16 = 65536 stands for 1.0 with 16 fractional bits, so 0.25 becomes One / 4 = 16384.
		/// </summary>
		const long One = 1 << 16;

		[Fact]
		public void ConvertScalesCoefficientsOfEveryStage() {
			FixedPointBiQuad filter = Cascade();
			Assert.Equal(new long[] { One / 4, One / 2, One / 4 }, filter.BCoeff);
			Assert.Equal(new long[] { One, -One / 2, One / 4 }, filter.ACoeff);
			Assert.Equal(new long[] { One / 2, One / 2, 0 }, filter.Child.BCoeff);
			Assert.Equal(new long[] { One, -One / 2, 0 }, filter.Child.ACoeff);
			Assert.Null(filter.Child.Child);
			Assert.Equal(6, filter.Length);
		}

		[Fact]
		public void ConstantInputSettlesAtCascadeDcGain() {
			FixedPointBiQuad filter = Cascade();
			long output = 0;
			for (int i = 0; i < 60; ++i)
				output = filter.GetOutput(One);
			// 8/3 = 4/3 * 2; after 60 steps the transient has died out, and two decimals allow for
			// rounding.
			Assert.Equal(8.0 / 3, output / (double)One, 2);
		}

		[Fact]
		public void ProductsSaturateAtLargestSignedValue() {
			BiQuad unity = new BiQuad(1, 0, 0, 1, 0, 0);
			// 16 bits hold at most 2^15 - 1 = 32767; an input far past it clips there, and
			// negatives clip at -32767.
			Assert.Equal(32767, new FixedPointBiQuad(unity, 16, 8).GetOutput(1000000));
			Assert.Equal(-32767, new FixedPointBiQuad(unity, 16, 8).GetOutput(-1000000));
		}

		[Fact]
		public void LongOverflowInSumsThrows() {
			FixedPointBiQuad filter = new FixedPointBiQuad(new BiQuad(1, 1, 0, 1, 0, 0), 63, 8);
			// The first call succeeds; on the second, the b0 and b1 terms, both near
			// long.MaxValue, sum past the long range and must throw rather than wrap.
			filter.GetOutput(long.MaxValue);
			Assert.Throws<OverflowException>(() => filter.GetOutput(long.MaxValue));
		}

		[Fact]
		public void LoadFeedsValueLengthTimes() {
			FixedPointBiQuad loaded = Cascade(), fed = Cascade();
			loaded.Load(One);
			for (int i = 0; i < fed.Length; ++i)
				fed.GetOutput(One);
			// Load(One) must leave the state that Length calls of GetOutput(One) leave.
			Assert.Equal(fed.GetOutput(One), loaded.GetOutput(One));
		}

		[Fact]
		public void FrequencyResponseIsLogSpacedCascadeMagnitude() {
			double[,] response = Cascade().FrequencyResponse(10, 1000, 48000, 4);
			Assert.Equal(2, response.GetLength(0));
			Assert.Equal(4, response.GetLength(1));
			// Four points half a decade apart, 10^0.5 = 3.162, so the bound 1000 itself is not
			// among them.
			double[] frequencies = { 10, 31.623, 100, 316.228 };
			for (int i = 0; i < 4; ++i)
				Assert.Equal(frequencies[i], response[0, i], 2);
			// Row 1 holds magnitudes; 10 Hz at 48 kHz is near DC, so about 8/3.
			Assert.Equal(8.0 / 3, response[1, 0], 3);
			Assert.True(response[1, 3] < response[1, 0]);
		}

		[Fact]
		public void HardwareEstimateGrowsWithWidthCountAndChannels() {
			FixedPointBiQuad filter = Cascade();
			int one = FixedPointBiQuad.GetSize(16, 2, 1);
			Assert.True(FixedPointBiQuad.GetSize(24, 2, 1) > one);
			Assert.True(FixedPointBiQuad.GetSize(16, 3, 1) > one);
			// Only SizeController is counted once; the rest doubles with two channels.
			Assert.Equal(2 * (one - FixedPointBiQuad.SizeController), FixedPointBiQuad.GetSize(16, 2, 2) - FixedPointBiQuad.SizeController);
			Assert.True(filter.Size > FixedPointBiQuad.SizeController);
			Assert.Equal(20, filter.Clock);
		}

		[Fact]
		public void CloneCopiesStateAndChildren() {
			FixedPointBiQuad filter = Cascade(), twin = Cascade();
			filter.GetOutput(One);
			twin.GetOutput(One);
			FixedPointBiQuad copy = (FixedPointBiQuad)filter.Clone();
			Assert.Equal(twin.GetOutput(One), copy.GetOutput(One));
			// Driving the copy must leave the original's stages, its child among them, alone.
			copy.GetOutput(5 * One);
			filter.GetOutput(One);
			Assert.Equal(twin.GetOutput(One), filter.GetOutput(One));

			// Clone(true) copies the child as a new object; Clone(false) leaves it out.
			FixedPointBiQuad withChildren = (FixedPointBiQuad)filter.Clone(true);
			Assert.NotNull(withChildren.Child);
			Assert.NotSame(filter.Child, withChildren.Child);
			Assert.Null(((FixedPointBiQuad)filter.Clone(false)).Child);
		}

		[Fact]
		public void SerializationRestoresCoefficientsAndChild() {
			FixedPointBiQuad filter = Cascade();
			DataContractSerializer serializer = new DataContractSerializer(typeof(FixedPointBiQuad), new[] { typeof(long[]) });
			MemoryStream stream = new MemoryStream();
			serializer.WriteObject(stream, filter);
			stream.Position = 0;
			FixedPointBiQuad restored = (FixedPointBiQuad)serializer.ReadObject(stream);
			Assert.Equal(filter.ACoeff, restored.ACoeff);
			Assert.Equal(filter.BCoeff, restored.BCoeff);
			Assert.Equal(filter.Child.ACoeff, restored.Child.ACoeff);
			Assert.Equal(filter.Child.BCoeff, restored.Child.BCoeff);
			Assert.Null(restored.Child.Child);
			long output = Cascade().GetOutput(One);
			// A nonzero output keeps the next check from passing on an all-zero filter.
			Assert.NotEqual(0, output);
			Assert.Equal(output, restored.GetOutput(One));
		}
	}
}
