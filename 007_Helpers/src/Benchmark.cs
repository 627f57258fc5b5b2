/*
 * Times the span from construction or Start to Stop using DateTime.Now, keeping both timestamps
 * for later reads; Stop returns the span in milliseconds and can also log it with two decimals.
 */
using System;
namespace Helpers
{
	public class Benchmark
	{
		DateTime _StartTime;
		DateTime _StopTime;
		string _Name;

		public DateTime StartTime { get { return _StartTime; } }
		public DateTime StopTime { get { return _StopTime; } }
		public TimeSpan RunningTime { get { return _StopTime - _StartTime; } }
		public string Name { get { return _Name; } }

		public Benchmark(string benchName)
		{
			_Name = benchName;
			_StartTime = DateTime.Now;
			_StopTime = _StartTime;
		}

		public DateTime Start()
		{
			_StartTime = DateTime.Now;
			// The stop time is set equal to the start time, so RunningTime reads zero rather than
			// a negative span until Stop is called.
			_StopTime = StartTime;
			return _StartTime;
		}

		public double Stop(bool doOutputInMs = false)
		{
			_StopTime = DateTime.Now;
			double MSper2k = (_StopTime - _StartTime).TotalMilliseconds;
			if (doOutputInMs) {
				VisuPress.Logging.Logger.LogBenchmark(string.Format("{0}: {1:F2}ms", _Name, MSper2k));
			}
			return MSper2k;
		}
	}
}
