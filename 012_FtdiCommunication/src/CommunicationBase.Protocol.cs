/*
 * Protocol constants and the client and sensor handshake steps for a device link. The constants
 * cover version bytes, error codes, stream keys, command and event codes, name tables and per-key
 * timeouts. TryConnectClient and TryConnectSensor work on a 1-based client address, mapped to an
 * index of address minus one and bounded by ConnectionManager.ConnectionCount. Each one reads the
 * device's properties, asks a compatibility check for two flags, and in its finally block stores
 * the flags and the property dictionary into per-index arrays. The byte helpers at the end pass
 * CommunicationIsBigEndian to TransferData, so conversions follow this instance's byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace FtdiCommunication
{
	public abstract partial class CommunicationBase
	{
		/// <summary>
		/// The protocol version is kept as two separate bytes, major and minor, rather than as one
		/// number.
		/// </summary>
		public static byte PROTOCOLVERSION_MAJOR = 0x00;
		public static byte PROTOCOLVERSION_MINOR = 0x37;

		#region Error codes

		/// <summary>
		/// CMD_ERRORCODE is 0, which no command code below uses, since those start at 1. The three
		/// error bytes are 0, 1 and 2.
		/// </summary>
		public static ushort CMD_ERRORCODE = 0;
		public static byte ERRORCODE_NOCLIENTCONNECTED = 0;
		public static byte ERRORCODE_NOSENSORCONNECTED = 1;
		public static byte ERRORCODE_SENSORCHANGED = 2;

		#endregion

		#region Stream keys

		/// <summary>
		/// Stream keys sit just below int.MaxValue: 2147483647 - 3 = 2147483644 down to 2147483641.
		/// Because command codes are ushort values and can be at most 65535, these keys can never
		/// clash with a command code in TIMEOUTS, which uses int keys for both.
		/// </summary>
		public static int STREAM_STARTED = 2147483644;
		public static int STREAM_STOPPED = 2147483643;
		public static int STREAM_LIVE_DATA = 2147483642;
		public static int STREAM_RECORD_DATA = 2147483641;
		/// <summary>
		/// LAST_CUSTOM_TIMEOUT_KEY equals the lowest stream key, so the custom keys fill the range
		/// 2147483641 to 2147483644.
		/// </summary>
		public static int LAST_CUSTOM_TIMEOUT_KEY = STREAM_RECORD_DATA;

		#endregion

		#region Command codes

		/// <summary>
		/// Command codes fall into three bands: 1–21, 164–203 and 423–425. CMD_GETCONNECTEDCLIENTS,
		/// CMD_GETKNOWNCLIENTS and CMD_UPDATEFILELISTINFO have no entry in _commandNames, so a
		/// lookup for them finds nothing.
		/// </summary>
		public static ushort CMD_GETCONNECTEDCLIENTS = 164;
		public static ushort CMD_GETKNOWNCLIENTS = 165;
		public static ushort CMD_GETDEVICEPROPERTY = 1;
		public static ushort CMD_SETDEVICEPROPERTY = 2;
		public static ushort CMD_POLLDATA = 3;
		public static ushort CMD_STARTSTREAMDATA = 4;
		public static ushort CMD_STOPSTREAMDATA = 5;
		public static ushort CMD_STARTRECORDDATA = 6;
		public static ushort CMD_STOPRECORDDATA = 7;
		public static ushort CMD_GETRECORDINFO = 8;
		public static ushort CMD_GETRECORDDATA = 9;
		public static ushort CMD_STOPGETRECORDDATA = 10;
		public static ushort CMD_DELETERECORDDATA = 11;
		public static ushort CMD_POLLDATACALIBRATION = 12;
		public static ushort CMD_FACTORYRESET = 13;
		public static ushort CMD_STARTSTREAMDATACALIBRATION = 14;
		public static ushort CMD_SAVECONFIG = 15;
		public static ushort CMD_SETGAINMODE = 16;
		public static ushort CMD_GETGAINMODE = 17;
		public static ushort CMD_SETTARAINFO = 18;
		public static ushort CMD_GETTARAINFO = 19;
		public static ushort CMD_SETADCTHRESHOLD = 20;
		public static ushort CMD_GETADCTHRESHOLD = 21;
		public static ushort CMD_GETSYSTIME = 176;
		public static ushort CMD_SETSYSTIME = 177;
		public static ushort CMD_GETUREF = 178;
		public static ushort CMD_SETUREF = 179;
		public static ushort CMD_GETSCANCYCLE = 180;
		public static ushort CMD_SETSCANCYCLE = 181;
		public static ushort CMD_GETFLASHSTORAGESTATUS = 182;
		public static ushort CMD_GETSENSORPROPERTY = 183;
		public static ushort CMD_SETSENSORPROPERTY = 184;
		public static ushort CMD_GETADCCONVDELAY = 185;
		public static ushort CMD_SETADCCONVDELAY = 186;
		public static ushort CMD_SAVESENSORCONFIG = 187;
		public static ushort CMD_GETCALIBRATIONMODE = 188;
		public static ushort CMD_SETCALIBRATIONMODE = 189;
		public static ushort CMD_GETSDLOGFLAG = 190;
		public static ushort CMD_SETSDLOGFLAG = 191;
		public static ushort CMD_BEGINUPDATETRANSFER = 192;
		public static ushort CMD_GETUPDATETRANSFERDATA = 193;
		public static ushort CMD_ENDUPDATETRANSFER = 194;
		public static ushort CMD_BEGINFILEDOWNLOAD = 195;
		public static ushort CMD_GETDOWNLOADTRANSFERDATA = 196;
		public static ushort CMD_ENDFILEDOWNLOAD = 197;
		public static ushort CMD_DELETEFILE = 198;
		public static ushort CMD_GETNROFFILES = 199;
		public static ushort CMD_GETFILENAMEBYINDEX = 200;
		public static ushort CMD_GETNROFDIRECTORIES = 201;
		public static ushort CMD_GETDIRNAMEBYINDEX = 202;
		public static ushort CMD_UPDATEFILELISTINFO = 203;
		public static ushort CMD_SUBSCRIBEEVENTS = 423;
		public static ushort CMD_UNSUBSCRIBEEVENTS = 424;
		public static ushort CMD_GETEVENS = 425;

		/// <summary>
		/// This table maps a command code to its text name, and the ushort constants widen to int
		/// keys. Static fields initialize in textual order, so the constants above must be declared
		/// first. If the table came first, every key would still be 0, the second Add would throw
		/// on a duplicate key, and type initialization would fail.
		/// </summary>
		private static Dictionary<int, string> _commandNames = new Dictionary<int, string>()
		{
			{ CMD_GETDEVICEPROPERTY, "CMD_GETDEVICEPROPERTY" },
			{ CMD_SETDEVICEPROPERTY, "CMD_SETDEVICEPROPERTY" },
			{ CMD_POLLDATA, "CMD_POLLDATA" },
			{ CMD_STARTSTREAMDATA, "CMD_STARTSTREAMDATA" },
			{ CMD_STOPSTREAMDATA, "CMD_STOPSTREAMDATA" },
			{ CMD_STARTRECORDDATA, "CMD_STARTRECORDDATA" },
			{ CMD_STOPRECORDDATA, "CMD_STOPRECORDDATA" },
			{ CMD_GETRECORDINFO, "CMD_GETRECORDINFO" },
			{ CMD_GETRECORDDATA, "CMD_GETRECORDDATA" },
			{ CMD_STOPGETRECORDDATA, "CMD_STOPGETRECORDDATA" },
			{ CMD_DELETERECORDDATA, "CMD_DELETERECORDDATA" },
			{ CMD_POLLDATACALIBRATION, "CMD_POLLDATACALIBRATION" },
			{ CMD_FACTORYRESET, "CMD_FACTORYRESET" },
			{ CMD_STARTSTREAMDATACALIBRATION, "CMD_STARTSTREAMDATACALIBRATION" },
			{ CMD_SAVECONFIG, "CMD_SAVECONFIG" },
			{ CMD_SETGAINMODE, "CMD_SETGAINMODE" },
			{ CMD_GETGAINMODE, "CMD_GETGAINMODE" },
			{ CMD_SETTARAINFO, "CMD_SETTARAINFO" },
			{ CMD_GETTARAINFO, "CMD_GETTARAINFO" },
			{ CMD_SETADCTHRESHOLD, "CMD_SETADCTHRESHOLD" },
			{ CMD_GETADCTHRESHOLD, "CMD_GETADCTHRESHOLD" },
			{ CMD_GETSYSTIME, "CMD_GETSYSTIME" },
			{ CMD_SETSYSTIME, "CMD_SETSYSTIME" },
			{ CMD_GETUREF, "CMD_GETUREF" },
			{ CMD_SETUREF, "CMD_SETUREF" },
			{ CMD_GETSCANCYCLE, "CMD_GETSCANCYCLE" },
			{ CMD_SETSCANCYCLE, "CMD_SETSCANCYCLE" },
			{ CMD_GETFLASHSTORAGESTATUS, "CMD_GETFLASHSTORAGESTATUS" },
			{ CMD_GETSENSORPROPERTY, "CMD_GETSENSORPROPERTY" },
			{ CMD_SETSENSORPROPERTY, "CMD_SETSENSORPROPERTY" },
			{ CMD_GETADCCONVDELAY, "CMD_GETADCCONVDELAY" },
			{ CMD_SETADCCONVDELAY, "CMD_SETADCCONVDELAY" },
			{ CMD_BEGINUPDATETRANSFER, "CMD_BEGINUPDATETRANSFER" },
			{ CMD_GETUPDATETRANSFERDATA, "CMD_GETUPDATETRANSFERDATA" },
			{ CMD_ENDUPDATETRANSFER, "CMD_ENDUPDATETRANSFER" },
			{ CMD_BEGINFILEDOWNLOAD, "CMD_BEGINFILEDOWNLOAD" },
			{ CMD_GETDOWNLOADTRANSFERDATA, "CMD_GETDOWNLOADTRANSFERDATA" },
			{ CMD_ENDFILEDOWNLOAD, "CMD_ENDFILEDOWNLOAD" },
			{ CMD_DELETEFILE, "CMD_DELETEFILE" },
			{ CMD_GETNROFFILES, "CMD_GETNROFFILES" },
			{ CMD_GETFILENAMEBYINDEX, "CMD_GETFILENAMEBYINDEX" },
			{ CMD_GETNROFDIRECTORIES, "CMD_GETNROFDIRECTORIES" },
			{ CMD_GETDIRNAMEBYINDEX, "CMD_GETDIRNAMEBYINDEX" },
			{ CMD_SAVESENSORCONFIG, "CMD_SAVESENSORCONFIG" },
			{ CMD_GETCALIBRATIONMODE, "CMD_GETCALIBRATIONMODE" },
			{ CMD_SETCALIBRATIONMODE, "CMD_SETCALIBRATIONMODE" },
			{ CMD_GETSDLOGFLAG, "CMD_GETSDLOGFLAG" },
			{ CMD_SETSDLOGFLAG, "CMD_SETSDLOGFLAG" },
			{ CMD_SUBSCRIBEEVENTS, "CMD_SUBSCRIBEEVENTS" },
			{ CMD_UNSUBSCRIBEEVENTS, "CMD_UNSUBSCRIBEEVENTS" },
			{ CMD_GETEVENS, "CMD_GETEVENS" }
		};

		/// <summary>
		/// Each key here is either a command code or a stream key, and maps to a wait value. Most
		/// values are 2000 or 5000, CMD_FACTORYRESET has 10000, and the two start-stream commands
		/// have -1. Some commands, such as CMD_GETDEVICEPROPERTY, and all event codes have no
		/// entry. The field is public and writable, so any caller can change entries.
		/// </summary>
		public static Dictionary<int, int> TIMEOUTS = new Dictionary<int, int>()
		{
			{ STREAM_LIVE_DATA, 5000 },
			{ STREAM_RECORD_DATA, 5000 },
			{ STREAM_STARTED, 3000 },
			{ STREAM_STOPPED, 3000 },
			{ CMD_POLLDATA, 2000 },
			{ CMD_STARTSTREAMDATA, -1 },
			{ CMD_STOPSTREAMDATA, 5000 },
			{ CMD_STARTRECORDDATA, 2000 },
			{ CMD_STOPRECORDDATA, 5000 },
			{ CMD_GETRECORDINFO, 5000 },
			{ CMD_GETRECORDDATA, 2000 },
			{ CMD_STOPGETRECORDDATA, 2000 },
			{ CMD_DELETERECORDDATA, 2000 },
			{ CMD_SETTARAINFO, 2000 },
			{ CMD_GETTARAINFO, 2000 },
			{ CMD_SETADCTHRESHOLD, 2000 },
			{ CMD_GETADCTHRESHOLD, 2000 },
			{ CMD_SETDEVICEPROPERTY, 2000 },
			{ CMD_SAVECONFIG, 5000 },
			{ CMD_FACTORYRESET, 10000 },
			{ CMD_GETSYSTIME, 2000 },
			{ CMD_SETSYSTIME, 2000 },
			{ CMD_GETUREF, 2000 },
			{ CMD_SETUREF, 2000 },
			{ CMD_GETSCANCYCLE, 2000 },
			{ CMD_SETSCANCYCLE, 2000 },
			{ CMD_GETFLASHSTORAGESTATUS, 5000 },
			{ CMD_GETSENSORPROPERTY, 5000 },
			{ CMD_SETSENSORPROPERTY, 5000 },
			{ CMD_GETADCCONVDELAY, 2000 },
			{ CMD_SETADCCONVDELAY, 2000 },
			{ CMD_BEGINUPDATETRANSFER, 2000 },
			{ CMD_GETUPDATETRANSFERDATA, 5000 },
			{ CMD_ENDUPDATETRANSFER, 2000 },
			{ CMD_BEGINFILEDOWNLOAD, 2000 },
			{ CMD_GETDOWNLOADTRANSFERDATA, 5000 },
			{ CMD_ENDFILEDOWNLOAD, 2000 },
			{ CMD_DELETEFILE, 2000 },
			{ CMD_GETNROFFILES, 2000 },
			{ CMD_GETFILENAMEBYINDEX, 2000 },
			{ CMD_GETNROFDIRECTORIES, 2000 },
			{ CMD_GETDIRNAMEBYINDEX, 2000 },
			{ CMD_POLLDATACALIBRATION, 2000 },
			{ CMD_STARTSTREAMDATACALIBRATION, -1 },
			{ CMD_SETGAINMODE, 2000 },
			{ CMD_GETGAINMODE, 2000 },
			{ CMD_SAVESENSORCONFIG, 2000 },
			{ CMD_GETCALIBRATIONMODE, 2000 },
			{ CMD_SETCALIBRATIONMODE, 2000 },
			{ CMD_GETSDLOGFLAG, 2000 },
			{ CMD_SETSDLOGFLAG, 2000 }
		};

		#endregion

		#region Event codes

		/// <summary>
		/// The event codes are contiguous, 3584 (0x0E00) through 3590, which keeps them well clear
		/// of the command codes.
		/// </summary>
		public static ushort EVT_CLIENTCONNECTED = 3584;
		public static ushort EVT_CLIENTDISCONNECTED = 3585;
		public static ushort EVT_SENSORCONNECTED = 3586;
		public static ushort EVT_SENSORDISCONNECTED = 3587;
		public static ushort EVT_HEARTBEAT = 3588;
		public static ushort EVT_HARDWARELOGMSG = 3589;
		public static ushort EVT_FILELISTUPDATED = 3590;

		private static Dictionary<int, string> _eventNames = new Dictionary<int, string>()
		{
			{ EVT_CLIENTCONNECTED, "EVT_CLIENTCONNECTED" },
			{ EVT_CLIENTDISCONNECTED, "EVT_CLIENTDISCONNECTED" },
			{ EVT_SENSORCONNECTED, "EVT_SENSORCONNECTED" },
			{ EVT_SENSORDISCONNECTED, "EVT_SENSORDISCONNECTED" },
			{ EVT_HEARTBEAT, "EVT_HEARTBEAT" },
			{ EVT_HARDWARELOGMSG, "EVT_HARDWARELOGMSG" },
			{ EVT_FILELISTUPDATED, "EVT_FILELISTUPDATED" }
		};

		/// <summary>
		/// Client connection events are the connect/disconnect pair. The sensor group also includes
		/// EVT_HEARTBEAT alongside its connect/disconnect pair.
		/// </summary>
		private static ushort[] _clientConnectionEvents = new ushort[] { EVT_CLIENTCONNECTED, EVT_CLIENTDISCONNECTED };
		private static ushort[] _sensorConnectionEvents = new ushort[] { EVT_SENSORCONNECTED, EVT_SENSORDISCONNECTED, EVT_HEARTBEAT };

		#endregion

		#region Core

		/// <summary>
		/// Returns true only when the properties were read and the client was found both compatible
		/// and supporting the default properties. Whether the event subscriptions succeed does not
		/// change the result. Address 1 maps to index 0.
		/// </summary>
		private async Task<bool> TryConnectClient(string pnpDeviceId, ushort clientAdress, CancellationToken cancelToken)
		{
			int iClientPosition = clientAdress - 1;
			bool isClientCompatible = false;
			bool areClientPropertiesDefaultSupported = false;
			Dictionary<ushort, byte[]> clientProps = null;

			// An address beyond the connection count returns before the try, so the finally block
			// does not run and no array is touched.
			if (iClientPosition >= ConnectionManager.ConnectionCount)
			{
				return false;
			}
			clientProps = new Dictionary<ushort, byte[]>();
			try
			{
				// Stops before any device I/O if cancellation was already requested. The exception
				// then goes to the OperationCanceledException handler, which records the client as
				// not compatible and rethrows.
				if (cancelToken.IsCancellationRequested)
				{
					cancelToken.ThrowIfCancellationRequested();
				}

				clientProps = await GetDeviceProperties(pnpDeviceId, clientAdress);

				// CheckClientCompatibility receives clientProps by ref and may replace it. It also
				// sets both flags that decide the branch below.
				CheckClientCompatibility(pnpDeviceId, clientAdress, ref clientProps,
					out isClientCompatible, out areClientPropertiesDefaultSupported);

				#region Subscribe to client events

				if (isClientCompatible && areClientPropertiesDefaultSupported)
				{
					// The per-address flag is reset to false on every attempt. It becomes true
					// only after every default handshake event is confirmed.
					if (DevicesSupportingDefaultHandshakeEvents.ContainsKey(clientAdress))
					{
						DevicesSupportingDefaultHandshakeEvents[clientAdress] = false;
					}
					else
					{
						DevicesSupportingDefaultHandshakeEvents.Add(clientAdress, false);
					}
					// The request is the default handshake events plus EVT_FILELISTUPDATED.
					// IsFileListInfoSupported is true only when the device's reply contains that
					// code; a null reply leaves it false.
					List<ushort> handShakeEventList = new List<ushort>();
					handShakeEventList.AddRange(ARR_DEFAULT_CLIENTHANDSHAKE_EVENTS);
					handShakeEventList.Add(EVT_FILELISTUPDATED);
					ushort[] subscribedEvents = await SubscribeEvents(pnpDeviceId, clientAdress,
						handShakeEventList.ToArray());
					IsFileListInfoSupported = (subscribedEvents != null && Array.IndexOf(subscribedEvents, EVT_FILELISTUPDATED) >= 0);

					// Counts only the default events the device confirmed; EVT_FILELISTUPDATED is
					// not counted. For example, if the array held three codes and two came back,
					// iCnt would be 2 and the flag would stay false.
					int iCnt = 0;
					foreach (ushort eventCode in ARR_DEFAULT_CLIENTHANDSHAKE_EVENTS)
					{
						if (subscribedEvents == null || Array.IndexOf(subscribedEvents, eventCode) == -1)
						{
							await Logger.LogInfoAsync("Could not subscribe event: " + eventCode.ToString() +
								" on connected client device!");
						}
						else
						{
							iCnt++;
							await Logger.LogInfoAsync("Successfully subscribe event: " + eventCode.ToString() + 
								" on connected client device!");
						}
					}
					if (iCnt == ARR_DEFAULT_CLIENTHANDSHAKE_EVENTS.Length)
					{
						DevicesSupportingDefaultHandshakeEvents[clientAdress] = true;
					}

					// Returning here still runs finally, which stores the true flags and the read
					// properties at this client's index.
					return true;
				}
				else
				{
					// When the client is not usable, the properties already read are discarded.
					// Finally then stores false flags and an empty dictionary for this index.
					isClientCompatible = false;
					areClientPropertiesDefaultSupported = false;
					clientProps = new Dictionary<ushort, byte[]>();
				}

				#endregion
			}
			catch (OperationCanceledException ex)
			{
				// Cancellation clears the state just as a failure does, so finally records the
				// client as unusable before the exception reaches the caller.
				isClientCompatible = false;
				areClientPropertiesDefaultSupported = false;
				clientProps = new Dictionary<ushort, byte[]>();
				throw ex;
			}
			catch (Exception ex)
			{
				// Any other exception is logged and swallowed. The method then falls through to
				// return false, after finally has stored the cleared state.
				isClientCompatible = false;
				areClientPropertiesDefaultSupported = false;
				clientProps = new Dictionary<ushort, byte[]>();
				Logger.LogException("TryConnectClient() failed!", ex);
			}
			finally
			{
				// The bound is read again here because ConnectionCount is checked after the
				// awaits. The arrays are written only while the index is still within it.
				if (iClientPosition < ConnectionManager.ConnectionCount)
				{
					_compatibleClients[iClientPosition] = isClientCompatible;
					_clientsDefaultPropertiesSupported[iClientPosition] = areClientPropertiesDefaultSupported;
					ClientPropertyDictionaries[iClientPosition] = clientProps;
				}
			}
			return false;
		}

		/// <summary>
		/// Follows the same pattern for the sensor behind a client address. If no sensor is plugged
		/// at that index, no properties are read, both flags stay false, and an empty dictionary is
		/// stored.
		/// </summary>
		private async Task<bool> TryConnectSensor(string pnpDeviceId, ushort clientAdress, CancellationToken cancelToken)
		{
			bool isSensorCompatible = false;
			bool areSensorPropertiesDefaultSupported = false;
			Dictionary<ushort, byte[]> sensorProps = null;
			int iClientPosition = clientAdress - 1;
			
			if (iClientPosition >= ConnectionManager.ConnectionCount)
			{
				return false;
			}
			// The plug state is read once, before any await, and that snapshot decides whether the
			// sensor is queried.
			bool isSensorPlugged = PluggedSensors[iClientPosition];
			sensorProps = new Dictionary<ushort, byte[]>();
			try
			{
				cancelToken.ThrowIfCancellationRequested();
				if (isSensorPlugged)
				{
					sensorProps = await GetSensorProperties(pnpDeviceId, clientAdress, true);
					CheckSensorCompatibility(pnpDeviceId, clientAdress, ref sensorProps, 
						out isSensorCompatible, out areSensorPropertiesDefaultSupported);
				}
				// A sensor that was not plugged reaches this test with both flags false and takes
				// the reset branch.
				if (isSensorCompatible && areSensorPropertiesDefaultSupported)
				{
					return true;
				}
				else
				{
					isSensorCompatible = false;
					areSensorPropertiesDefaultSupported = false;
					sensorProps = new Dictionary<ushort, byte[]>();
				}
			}
			catch (OperationCanceledException ex)
			{
				isSensorCompatible = false;
				areSensorPropertiesDefaultSupported = false;
				sensorProps = new Dictionary<ushort, byte[]>();
				throw ex;
			}
			catch (Exception ex)
			{
				isSensorCompatible = false;
				areSensorPropertiesDefaultSupported = false;
				sensorProps = new Dictionary<ushort, byte[]>();
				Logger.LogException("TryConnectSensor() failed!", ex);
			}
			finally
			{
				if (iClientPosition < ConnectionManager.ConnectionCount)
				{
					// ReadySensors mirrors the compatibility flag stored for this index.
					ReadySensors[iClientPosition] = isSensorCompatible;
					_sensorsDefaultPropertiesSupported[iClientPosition] = areSensorPropertiesDefaultSupported;
					SensorPropertyDictionaries[iClientPosition] = sensorProps;
					if (ReadySensors[iClientPosition])
					{
						// FoundSensorSerials is written only for a ready sensor whose properties
						// include PROP_SENSOR_SERIALNUMBER. Otherwise the entry already held at
						// that index is left unchanged, not cleared.
						if (SensorPropertyDictionaries != null &&
							SensorPropertyDictionaries[iClientPosition] != null &&
							SensorPropertyDictionaries[iClientPosition].ContainsKey(BaseConstants.PROP_SENSOR_SERIALNUMBER))
						{
							FoundSensorSerials[iClientPosition] = 
								ByteArrayToString(SensorPropertyDictionaries[iClientPosition][BaseConstants.PROP_SENSOR_SERIALNUMBER], true);
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Passes the handshake state straight to ConnectionManager. Awaiting it lets any exception
		/// reach the caller.
		/// </summary>
		private async Task NotifyNewHandshakeState(int deviceId, DeviceType devType, HandshakeState handshakeState)
		{
			await ConnectionManager.NotifyForNewHandshakeState(deviceId, devType, handshakeState);
		}

		/// <summary>
		/// Passes the handshake details unchanged to ConnectionManager and awaits the call.
		/// </summary>
		private async Task NotifyNewHandshakeInfo(DeviceType devType, int masterId, string clientKey, string sensorKey, bool bIsConnected, bool bIsCompatible)
		{
			await ConnectionManager.NotifyForNewHandshakeInfo(devType, masterId, clientKey, sensorKey, bIsConnected, bIsCompatible);
		}

		#endregion // Core

		#region Communication utilities

		/// <summary>
		/// Converts bytes to hex text using this instance's byte order.
		/// </summary>
		protected string ByteArrayToHexString(byte[] bytesInput)
		{
			return TransferData.ByteArrayToHexString(bytesInput, CommunicationIsBigEndian);
		}

		/// <summary>
		/// Does the reverse of ByteArrayToHexString, with the same byte order.
		/// </summary>
		protected byte[] HexStringToByteArray(string hex)
		{
			return TransferData.HexStringToByteArray(hex, CommunicationIsBigEndian);
		}

		/// <summary>
		/// Unlike the other helpers here, this search does not depend on the byte order setting.
		/// </summary>
		protected int SearchBytes(byte[] haystack, byte[] needle)
		{
			return TransferData.SearchBytes(haystack, needle);
		}

		/// <summary>
		/// Encodes a DateTime as Unix timestamp bytes in the link's byte order.
		/// </summary>
		protected byte[] GetUnixTimeStampBytes(DateTime input)
		{
			return TransferData.GetUnixTimeStampBytes(input, CommunicationIsBigEndian);
		}

		/// <summary>
		/// Decodes timestamp bytes. The result is nullable, so callers must handle a missing value.
		/// </summary>
		protected DateTime? GetTimestampFromBytes(byte[] input)
		{
			return TransferData.GetTimestampFromBytes(input, CommunicationIsBigEndian);
		}

		#endregion // Communication utilities
	}
}
