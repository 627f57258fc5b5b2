using System;
using System.Runtime.Serialization;

namespace MeasuringComponents
{
	/// <summary>
	/// This class is for statistic values of ONE zone for VisuSense system and VisuSys923 system.
	/// Data values are measured area based and for the actual measurement point in time.
	/// </summary>
	[DataContract]
	public class ZoneFrameStatistic : FrameStatistic
	{
		#region Data members definition to serialize/deserialize 

		/// <summary>
		/// To remember the time position of this frame in the record sequence
		/// </summary>
		[DataMember(Name = "TimeKey")]
		private TimeSpan m_TimeKey = TimeSpan.FromMilliseconds(0);

		/// <summary>
		/// ID of this statistics zone
		/// </summary>
		[DataMember(Name = "ZoneId")]
		private string m_ZoneId = "";

		/// <summary>
		/// The percentual value of the avg pressure statistic value of this frame container
		/// related to the avg pressure statistic value of the complete measuring area
		/// </summary>
		[DataMember(Name = "ZonePercOfTotalAvgPressure")]
		private float m_ZonePercOfTotalAvgPressure;

		/// <summary>
		/// Area value in [mm²] of pressure cells summed up in this zone
		/// </summary>
		[DataMember(Name = "ZoneMillimeterAreaOfPressure")]
		private float m_ZoneMillimeterAreaOfPressure;
		#endregion

		/// <summary>
		/// To remember the time position of this frame in the record sequence
		/// </summary>
		public TimeSpan TimeKey { get => m_TimeKey; set => m_TimeKey = value; }

		/// <summary>
		/// ID of this statistics zone
		/// </summary>
		public string ZoneId { get => m_ZoneId; set => m_ZoneId = value; }

		/// <summary>
		/// The percentual value of the avg pressure statistic value of this frame container
		/// related to the avg pressure statistic value of the complete measuring area
		/// </summary>
		public float ZonePercOfTotalAvgPressure { get => m_ZonePercOfTotalAvgPressure; set => m_ZonePercOfTotalAvgPressure = value; }

		/// <summary>
		/// Area value in [mm²] of pressure cells summed up in this zone
		/// </summary>
		public float ZoneMillimeterAreaOfPressure { get => m_ZoneMillimeterAreaOfPressure; set => m_ZoneMillimeterAreaOfPressure = value; }

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="minPressure">Minimum pressure value given in [mmHg]</param>
		/// <param name="maxPressure">Maximum pressure value given in [mmHg]</param>
		/// <param name="avgPressure">Sensor counter measured area based arithmetic average pressure value given in [mmHg].</param>
		/// <param name="percPressureArea">In percent of measuring area the summarized area of pressure was dynamically calculated and so is constant
		/// over the whole period.</param>
		/// <param name="mmPressureArea">Area value in [mm²] of pressure cells summed up in this zone</param>
		/// <param name="zonePercOfTotalAvgPressure">The percentual value of the avg pressure statistic value of this frame container
		/// related to the avg pressure statistic value of the complete measuring area</param>
		public ZoneFrameStatistic(string zoneId, float minPressure, float maxPressure, float avgPressure, int percPressureArea, float mmPressureArea, float zonePercOfTotalAvgPressure)
			: base(minPressure, maxPressure, avgPressure, percPressureArea, 0u, null)
		{
			// The base receives 0u and null for its last two arguments, so the zone values set
			// here are the only zone-specific state this constructor fills in.
			m_ZoneId = zoneId;
			m_ZonePercOfTotalAvgPressure = zonePercOfTotalAvgPressure;
			// mmPressureArea is kept as the zone area in mm², separate from percPressureArea which
			// the base stores as a whole-number percent.
			m_ZoneMillimeterAreaOfPressure = mmPressureArea;
		}

		#endregion
	}
}
