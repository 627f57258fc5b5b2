/*
 * Measures how often CountCall is invoked, using a Stopwatch started at construction. Calls are
 * counted in windows of at least one second; each closed window sets the current rate and updates
 * a running mean, and the results are logged at most once per LogIntervalPerSeconds. The rates
 * change only inside CountCall, so they keep their last values while no calls arrive.
 */
using System.Diagnostics;

namespace Helpers {
	public class SpeedCheck {
		private readonly Stopwatch m_stopwatch;
		private string m_sName = "";
		private int m_nOnNewCallCount = 0;
		private float m_fOnNewCallLastSampleTime = 0f;
		private float m_fOnNewCallCurrentHz = 0f;
		private float m_fOnNewCallAvgHz = 0f;
		private int m_fOnNewCallSampleCount = 0;
		private float m_fOnNewCallLogIntervalSeconds = 1f;
		private float m_fOnNewCallLastLogTime = 0f;

		public SpeedCheck(string name) {
			m_sName = name;
			m_stopwatch = Stopwatch.StartNew();
		}

		// Ersetzt Mathf.Lerp
		private float Lerp(float a, float b, float t) {
			return a + (b - a) * t;
		}

		public float CurrentCallRateInHz { get { return m_fOnNewCallCurrentHz; } }
		public float AverageCallRateInHz { get { return m_fOnNewCallAvgHz; } }

		public float LogIntervalPerSeconds {
			get { return m_fOnNewCallLogIntervalSeconds; }
			set { m_fOnNewCallLogIntervalSeconds = value; }
		}

		/// <summary>
		/// The stopwatch keeps running; the zeroed sample time makes the next CountCall open a
		/// fresh window.
		/// </summary>
		public void Reset() {
			m_nOnNewCallCount = 0;
			m_fOnNewCallLastSampleTime = 0;
			m_fOnNewCallCurrentHz = 0;
			m_fOnNewCallAvgHz = 0;
			m_fOnNewCallSampleCount = 0;
			m_fOnNewCallLastLogTime = 0;

		}

		public void CountCall() {
			m_nOnNewCallCount++;

			// Zeit in Sekunden (wie Time.time in Unity)
			float currentTime = (float)m_stopwatch.Elapsed.TotalSeconds;

			// Initialisierung
			if (m_fOnNewCallLastSampleTime <= 0f)
				m_fOnNewCallLastSampleTime = currentTime;

			float elapsed = currentTime - m_fOnNewCallLastSampleTime;

			// Sample-Rate berechnen
			if (elapsed >= 1.0f) {
				// The current rate is calls per elapsed seconds of the window; for example, 30
				// calls over 1.5 s gives 20 Hz.
				m_fOnNewCallCurrentHz = m_nOnNewCallCount / elapsed;
				m_fOnNewCallSampleCount++;

				// Weighting by 1/n makes the average the arithmetic mean of all window rates:
				// windows of 10 Hz then 20 Hz give Lerp(0, 10, 1) = 10, then Lerp(10, 20, 0.5) =
				// 15.
				m_fOnNewCallAvgHz = Lerp(
					m_fOnNewCallAvgHz,
					m_fOnNewCallCurrentHz,
					1.0f / m_fOnNewCallSampleCount
				);

				m_nOnNewCallCount = 0;
				m_fOnNewCallLastSampleTime = currentTime;
			}

			// Logging im gewünschten Intervall
			if (currentTime - m_fOnNewCallLastLogTime >= m_fOnNewCallLogIntervalSeconds &&
				m_fOnNewCallSampleCount > 0) {
				// Because the last log time starts at 0, the first log can fire as soon as the
				// first window closes.
				m_fOnNewCallLastLogTime = currentTime;

				VisuPress.Logging.Logger.LogBenchmark(string.Format(
					"{0}: current rate = {1:F1} Hz, avg rate = {2:F1} Hz",
					m_sName,
					m_fOnNewCallCurrentHz,
					m_fOnNewCallAvgHz
				));
			}
		}

}
}
