using System;

namespace MeasuringComponents
{
  /// <summary>
  /// This event delegate is used to provide a function for receiving complete
  /// pressure statistics for a specific pressure sensor.
  /// </summary>
  /// <param name="visIdx">The index of the Vis for which new statistics are available.</param>
  /// <param name="maxPressure">The maximum pressure value.</param>
  /// <param name="minPressure">The minimum pressure value.</param>
  /// <param name="avgPressure">The average pressure value.</param>
  /// <param name="pressureAreaPercent">The pressure area percentage.</param>
  /// <param name="pressureAreaMM2">The pressure area in mm²</param>
  public delegate void NewStatisticDataReceivedEvent(int visIdx, float maxPressure, float minPressure, float avgPressure, int pressureAreaPercent, double pressureAreaMM2, UInt64 frameCounter);

  /// <summary>
  /// This event delegate is used to provide a function for receiving complete
  /// pressure statistics for a specific pressure sensor including total front and back pressure.
  /// </summary>
  /// <param name="visIdx">The index of the Vis for which new statistics are available.</param>
  /// <param name="maxPressure">The maximum pressure value.</param>
  /// <param name="minPressure">The minimum pressure value.</param>
  /// <param name="avgPressure">The average pressure value.</param>
  /// <param name="ttlFrontPressure">The front total percentage.</param>
  /// <param name="ttlBackPressure">The back total percentage.</param>
  /// <param name="pressureAreaPercent">The pressure area percentage.</param>
  /// <param name="pressureAreaMM2">The pressure area in mm²</param>
  public delegate void NewStatisticDataReceivedEvent2(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureAreaPercent, double pressureAreaMM2, UInt64 frameCounter);
}
