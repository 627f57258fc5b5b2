/*
 * Maps a number linearly from an input range fixed at construction onto an output range passed
 * with each call, clamping the input first. With input 0..10 and output 0..100, 2.5 gives 25, and
 * 15 is clamped to 10, giving 100.
 */
namespace Helpers {
	public class Scaler {
		private double InputRangeMax = double.MaxValue;
		private double InputRangeMin = double.MinValue;

		public Scaler(double inputRangeMin, double inputRangeMax) {
			InputRangeMin = inputRangeMin;
			InputRangeMax = inputRangeMax;
		}

		public double ScaleValue(double value, double outputRangeMin, double outputRangeMax) {
			// A zero-width input range would divide by zero, so the output minimum is returned
			// instead.
			if ((InputRangeMax - InputRangeMin) == 0) { return outputRangeMin; }

			if (value > InputRangeMax) value = InputRangeMax;
			if (value < InputRangeMin) value = InputRangeMin;

			return (value - InputRangeMin) * ((outputRangeMax - outputRangeMin) / (InputRangeMax - InputRangeMin)) + outputRangeMin;
		}

		public float ScaleValue(float value, float outputRangeMin, float outputRangeMax) {
			if ((InputRangeMax - InputRangeMin) == 0) { return outputRangeMin; }

			if (value > InputRangeMax) value = (float)InputRangeMax;
			if (value < InputRangeMin) value = (float)InputRangeMin;

			return (value - (float)InputRangeMin) * ((outputRangeMax - outputRangeMin) / ((float)InputRangeMax - (float)InputRangeMin)) + outputRangeMin;
		}

	}

}
