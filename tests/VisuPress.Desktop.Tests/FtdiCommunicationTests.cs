/*
 * Drives the connection manager's jobs (Connection, DeviceSetup, Measure, Record, Files and
 * Update) against the hub object m_hub with the insole clients m_client and m_client2, then checks
 * both what the manager returns and what changed on the hub or client, such as its files, clock,
 * flash status or properties. Live events are caught through TaskCompletionSource objects awaited
 * with Within, or polled with SpinWait.SpinUntil up to Wait. Tests that shorten a command timeout
 * write into the static CommunicationBase.TIMEOUTS, which every test shares, and remove that entry
 * again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using FTD2XX_NET.Simulation;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    /// <summary>
    /// The device jobs through the connection manager (012) against the simulated sensor hub of
    /// stubs/FTD2XX: hub at address 0, insole clients at addresses 1 and 2.
    /// </summary>
    public class FtdiCommunicationTests : StandInHubTests<InsolePair>
    {
        /// <summary>
        /// Addresses 1 and 2 on the hub, each with its serial number. Several manager calls below
        /// take the client's address (1 for this one), others its index in the device set (0 for
        /// this one).
        /// </summary>
        private readonly InsoleClient m_client = new InsoleClient(1, "C-0001");
        private readonly InsoleClient m_client2 = new InsoleClient(2, "C-0002");

        public FtdiCommunicationTests() : base("TTH00042")
        {
        }

        /// <summary>
        /// Read on each use, so it gives the PnP id of whatever master ConnectAsync or OpenHubAsync
        /// has set; the property getters below pass it to name the hub.
        /// </summary>
        private string Pnp { get { return Manager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId; } }

        private static string Text(byte[] value)
        {
            // Turns a property reply into a string so it can be compared with values such as "v2"
            // or "C-0001".
            return TransferData.ByteArrayToString(value, true, false);
        }

        /// <summary>Records on client 1 for a while and stops.</summary>
        private async Task<DeviceFileInfo> RecordAsync()
        {
            // Only client 1 is connected, then a record is taken for a new patient id with the
            // type "walk"; the download tests use the device file this returns.
            Assert.True(await ConnectAsync(m_client));
            return await RecordAsync(Guid.NewGuid(), "walk");
        }

        [Fact]
        public async Task FindsAndOpensTheHub()
        {
            // Exactly one device matches the description "Sensor Hub" and none matches "camera".
            FTDI_USBDeviceInfo hub = Manager.Connection.Master.GetFTDIUSBDevices("Sensor Hub").Single();
            Assert.Empty(Manager.Connection.Master.GetFTDIUSBDevices("camera"));

            Assert.True(await Manager.Connection.Master.SetCurrentUSBMaster(hub));
            // The master handshake is expected to return 0, after which the hub at index 0 has its
            // handshake events subscribed.
            Assert.Equal(0, await Manager.Connection.Master.HandleMasterHandshake(CancellationToken.None));

            Assert.True(Manager.Connection.Master.IsCurrentUSBMasterSet);
            Assert.True(Manager.Connection.AreHandshakeEventsSubscribed(0));
            Assert.Equal("COM7", hub.ComPort);
            // OrderBy makes the check independent of the order the hub reports its events in, so
            // the expected pair has to be listed in ascending value order.
            Assert.Equal(new ushort[] { CommunicationBase.EVT_CLIENTCONNECTED, CommunicationBase.EVT_CLIENTDISCONNECTED },
                (await Manager.Connection.Master.GetEvents()).OrderBy(e => e));
        }

        [Fact]
        public async Task ConnectsTheDeviceSetWithClientAndSensorHandshakes()
        {
            m_hub.PlugSensor(m_client, new InsoleSensor("S-L-0001", 240, 0));
            m_hub.PlugSensor(m_client2, new InsoleSensor("S-R-0002", 240, 1));
            m_hub.ConnectClient(m_client);
            m_hub.ConnectClient(m_client2);
            var states = new List<string>();
            // One delegate serves as both the client and the sensor callback; each entry joins
            // device type, index and state, for example "Client0FoundCompatibleDevice". The lock
            // guards the list in case callbacks arrive from more than one thread.
            NotifyNewHandshakeState record = (s, id, type, state) => { lock (states) { states.Add(type + "" + id + state); } return Task.FromResult(true); };

            // The test expects 2 with both clients connected.
            Assert.Equal(2, await OpenHubAsync());
            Assert.True(await Manager.Connection.Clients.HandleClientSensorHandshake(CancellationToken.None, record, record));

            // The order is fixed: each client's handshake is followed by its sensor's, client
            // index 0 before index 1.
            Assert.Equal(new[] { "Client0FoundCompatibleDevice", "Sensor0FoundCompatibleDevice", "Client1FoundCompatibleDevice", "Sensor1FoundCompatibleDevice" }, states);
            Assert.True(Manager.Connection.AreAllCompatibleClientsAndSensorsConnected);
            Assert.Equal(HorizontalPosition.Right, Manager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(1));
            Assert.Equal("S-L-0001", Manager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(0).SensorSerialNumber);
            Assert.Equal((sbyte)-48, Manager.Connection.Clients.GetRSSI(0));
        }

        [Fact]
        public async Task IncompatibleClientIsReportedByTheHandshake()
        {
            // Without the comm module firmware version the client counts as incompatible.
            m_client.Properties.Remove(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE);
            m_hub.ConnectClient(m_client);
            var states = new List<HandshakeState>();
            await OpenHubAsync();

            Assert.False(await Manager.Connection.Clients.HandleClientSensorHandshake(CancellationToken.None,
                (s, id, type, state) => { states.Add(state); return Task.FromResult(true); }));

            // Exactly one state is reported, the client is not counted as compatible, and no
            // handshake events are subscribed for 1.
            Assert.Equal(HandshakeState.FoundIncompatibleDevice, Assert.Single(states));
            Assert.False(Manager.Connection.IsCompatibleClientConnected(0));
            Assert.False(Manager.Connection.AreHandshakeEventsSubscribed(1));
        }

        [Fact]
        public async Task ReadsDeviceAndSensorProperties()
        {
            Assert.True(await ConnectAsync(m_client));

            // The client serial is the one given in m_client's constructor; hub, client and sensor
            // are each reached through their own DeviceSetup part.
            Assert.Equal("v2", Text(await Manager.DeviceSetup.Master.GetMasterDeviceProperty(Pnp, BaseConstants.PROP_DEVICE_HWVERSION)));
            Assert.Equal("C-0001", Text(await Manager.DeviceSetup.Clients.GetClientDeviceProperty(Pnp, 1, BaseConstants.PROP_DEVICE_SERIALNUMBER)));
            Assert.Equal("S-1", Text(await Manager.DeviceSetup.Sensors.GetSensorDeviceProperty(Pnp, 1, BaseConstants.PROP_SENSOR_SERIALNUMBER)));
        }

        [Fact]
        public async Task MeasuresLivePressureAndIMUFrames()
        {
            Assert.True(await ConnectAsync(m_client));
            // The values are set before streaming starts, so the first frames already carry them.
            m_client.Sensor.CellValues[2] = 812;
            m_client.ImuValues[1] = 9.81f;
            var pressure = new TaskCompletionSource<float[]>();
            var imu = new TaskCompletionSource<MatrixIMUData>();
            // TrySetResult keeps only the first frame of each kind; later frames return false and
            // are ignored.
            Manager.Measure.OnNewPressureData += (idx, values, length, ts) => Task.FromResult(pressure.TrySetResult(values));
            Manager.Measure.OnNewIMUData += (idx, values, ts) => Task.FromResult(imu.TrySetResult(values));

            // One result per client in the device set is expected, here true then false for an
            // acceleration-only request.
            Assert.Equal(new[] { true, false }, await Manager.Measure.SetIMUDataRequest("1.0", new IMUDataRequest { Acceleration = true }));
            Assert.True(Manager.Measure.StartDataReading());

            // Four cells per frame with cell 2 holding 812; the IMU frame carries 9.81 as
            // acceleration value 1.
            Assert.Equal(new float[] { 0, 0, 812, 0 }, await Within(pressure.Task));
            Assert.Equal(9.81f, (await Within(imu.Task)).Data.Acceleration.Values[1]);
            Assert.True(await Manager.Measure.StopDataReading());
            // After the stop, index 0 no longer counts as streaming.
            Assert.False(Manager.Measure.IsDataStreamingStarted(0));
        }

        [Fact]
        public async Task StartsAndStopsARecordOnTheDevice()
        {
            Assert.True(await ConnectAsync(m_client, m_client2));
            Guid patient = Guid.NewGuid();
            // A clock set far in the past makes it clear that SynchronizeTime moved it to within
            // two seconds of now.
            m_client.ClockUtc = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // As the pages start a record: the clocks set, then the start, whose time counts the record time.
            Assert.True(await Manager.Record.SynchronizeTime());
            Assert.InRange(m_client.ClockUtc, DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow.AddSeconds(2));
            // 0 is a started record, and its start time, taken as the record time, has to lie
            // within the two seconds before now.
            Assert.Equal(0, await Manager.Record.StartRemoteRecord(patient, null, "walk"));
            Assert.InRange(Manager.Record.CurrentRecordTimeStampUtc.Value, DateTime.UtcNow.AddSeconds(-2), DateTime.UtcNow);
            // The flash reports Recording while the record runs and Ready again once it has
            // stopped.
            Assert.Equal(FlashStorageStatus.Recording, (await Manager.Record.CheckSDCardStatusCurrentDeviceSet())[0]);
            await Task.Delay(100);
            Assert.True(await Manager.Record.StopRemoteRecord());

            string path = Manager.Record.CurrentRecordDeviceFile.FilePathDevice;
            // The record file lies under the device's record folder and is not empty.
            Assert.StartsWith(Manager.Record.RecordsFolderOnDevice, path);
            Assert.True(m_client.Files[path].Length > 0);
            Dictionary<string, string> info = await Manager.Record.GetRecordInfo(0, path);
            Assert.Equal(patient.ToString(), info["PatientId"]);
            // The record info's PatientId is the patient guid, and RecordDataLength is the file's
            // byte count as a decimal string.
            Assert.Equal(m_client.Files[path].Length.ToString(), info["RecordDataLength"]);
            Assert.Equal(FlashStorageStatus.Ready, (await Manager.Record.CheckSDCardStatusCurrentDeviceSet())[0]);
        }

        [Fact]
        public async Task RecordDoesNotStartOnAFlashThatIsNotReady()
        {
            Assert.True(await ConnectAsync(m_client));
            m_client.FlashStatus = (byte)FlashStorageStatus.Volume_Full;

            // The pages decode 10 to 19 as the flash status + 11; a status the firmware does not
            // report (unknown) is a start that failed.
            int result = await Manager.Record.StartRemoteRecord(Guid.NewGuid());
            Assert.InRange(result, 10, 19);
            // For example, a flash status of 3 would come back as 14, and 14 − 11 gives back 3.
            Assert.Equal(FlashStorageStatus.Volume_Full, (FlashStorageStatus)(result - 11));
            m_client.FlashStatus = (byte)FlashStorageStatus.Unknown;
            // Unknown is expected to give 1 instead of a value in the 10 to 19 range.
            Assert.Equal(1, await Manager.Record.StartRemoteRecord(Guid.NewGuid()));
        }

        [Fact]
        public async Task DownloadsARecordWithProgress()
        {
            DeviceFileInfo file = await RecordAsync();
            int lastPercent = -1;

            // The callback keeps only the latest percentage, which must end at 100.
            var download = await DownloadAsync(file, (s, idx, name, percent) => Task.FromResult(lastPercent = percent));

            Assert.True(download.Ok);
            Assert.Equal(100, lastPercent);
            // The test counts each frame as 4 + 2 * 4 = 12 bytes of the file, so a 120-byte record
            // would give 10 frames.
            Assert.Equal(m_client.Files[file.FilePathDevice].Length / (4 + 2 * 4), download.Frames.Count);
        }

        [Fact]
        public async Task DownloadThatTheDeviceBreaksOffEndsUnsuccessfully()
        {
            DeviceFileInfo file = await RecordAsync();
            // frames far enough apart that the record is taken away while it is still streamed
            m_hub.RecordStreamIntervalInMs = 50;

            // Every progress report removes the record from the client under the Files lock, so
            // the device loses it during the download, which must then end with Ok false.
            var download = await DownloadAsync(file, (s, idx, name, percent) => { lock (m_client.Files) { m_client.Files.Remove(file.FilePathDevice); } return Task.FromResult(0); });

            Assert.False(download.Ok);
        }

        [Fact]
        public async Task DownloadsAndDeletesAFile()
        {
            // A 130-byte pattern of i * 7 kept to its low byte (i = 40 gives 280, stored as 24) so
            // that any byte out of place fails the comparison.
            byte[] content = Enumerable.Range(0, 130).Select(i => (byte)(i * 7)).ToArray();
            m_client.Files["/LOG/boot.txt"] = content;
            Assert.True(await ConnectAsync(m_client));

            Assert.Equal(content, await Manager.Files.DownloadFile(1, "/LOG/boot.txt"));
            Assert.True(await Manager.Files.DeleteFile(1, "/LOG/boot.txt"));

            // After the delete, the client no longer holds the file.
            Assert.False(m_client.Files.ContainsKey("/LOG/boot.txt"));
        }

        [Fact]
        public async Task TaresAClient()
        {
            Assert.True(await ConnectAsync(m_client));

            // Two tara values are saved for index 0.
            Assert.True(await Manager.Measure.SaveTaraToClient(0, new[] { 1.5f, 2.5f }));

            KeyValuePair<string, float[]>? tara = await Manager.Measure.GetTaraInfoFromClient(0);
            // Read back, they fill the first two of four values and the rest are 0; the key of the
            // returned pair is not checked.
            Assert.Equal(new[] { 1.5f, 2.5f, 0f, 0f }, tara.Value.Value);
        }

        [Fact]
        public async Task UpdatesTheClientFirmwareAsTheSettingsPageStartsIt()
        {
            // The Settings page runs the update on the current manager, at first one that was
            // given no receiver; here none is plugged in yet.
            UsbBus.Unplug(m_hub);
            // The package goes to a unique temp file, which the finally block deletes.
            string package = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid() + ".zip");
            using (ZipArchive zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                using (StreamWriter list = new StreamWriter(zip.CreateEntry("UpdateOperations.csv").Open()))
                    list.Write("0;0;client.bin;1;Comm;2.2.0;0;radio");
                using (Stream image = zip.CreateEntry("client.bin").Open())
                    image.Write(new byte[200], 0, 200);
            }
            var states = new List<string>();
            var percents = new List<int>();
            // The user answers OK to "connect one receiver" with the hub plugged in, and to
            // "connect the missing client" with the client switched on.
            UpdateStateChanged settingsPage = (state, ok, result) =>
            {
                // Each entry is the state, then " " or " failed ", then the result text, which is
                // how the asserts below match it.
                states.Add(state + (ok ? " " : " failed ") + result);
                if (state == UpdateState.FinishMasterDeviceCheck && !ok)
                    UsbBus.Plug(m_hub);
                if (state == UpdateState.FinishClientDeviceCheck && !ok)
                {
                    m_hub.ConnectClient(m_client);
                    // The client is switched on, and the callback waits until index 0 counts as
                    // compatible before answering OK.
                    SpinWait.SpinUntil(() => Manager.Connection.IsCompatibleClientConnected(0), Wait);
                }
                return Task.FromResult(true);
            };
            try
            {
                // The expected result is 1; progress reaches the list only as a single 100.
                Assert.Equal(1, await Manager.DeviceSetup.Update.FirmwareUpdate(package, settingsPage, percent => { percents.Add(percent); return Task.CompletedTask; }, key => null));
            }
            finally
            {
                File.Delete(package);
            }

            Assert.Contains("FinishMasterDeviceCheck failed ", states);
            // The client check fails once for address 1 before the client is connected.
            Assert.Contains("FinishClientDeviceCheck failed No client found with address: 1", states);
            Assert.Contains("RunningUpdateOperation 0", states);
            Assert.Equal(new[] { 100 }, percents);
            Assert.Equal("2.2.0", Text(await Manager.DeviceSetup.Clients.GetClientDeviceProperty(Pnp, 1, BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE)));
        }

        [Fact]
        public async Task ClientDroppingOutWhileStreamingIsADisturbanceUntilItStreamsAgain()
        {
            Assert.True(await ConnectAsync(m_client));
            var disturbances = new List<CommunicationInterruptionType>();
            var lost = new TaskCompletionSource<bool>();
            // Every disturbance is collected under a lock; lost completes on the first client
            // LostDevice handshake state.
            Manager.Connection.OnDisturbedCommunication += (s, idx, type) => { lock (disturbances) { disturbances.Add(type); } return Task.FromResult(0); };
            m_manager.OnNewHandshakeState += (s, id, type, state) => Task.FromResult(type == DeviceType.Client && state == HandshakeState.LostDevice && lost.TrySetResult(true));
            Assert.True(Manager.Measure.StartDataReading());
            // Streaming has to be running before the client drops out.
            Assert.True(SpinWait.SpinUntil(() => Manager.Measure.IsDataStreamingStarted(0), Wait));

            m_hub.DisconnectClient(m_client);

            // Dropping out while streaming gives exactly one ClientDisconnected disturbance, and
            // index 0 counts as disturbed.
            Assert.True(SpinWait.SpinUntil(() => disturbances.Count == 1, Wait));
            Assert.Equal(CommunicationInterruptionType.ClientDisconnected, disturbances.Single());
            Assert.True(Manager.Connection.IsConnectionDisturbed(0));
            // The hub answers for the absent client; its last signal strength stays.
            Assert.Null(await Manager.DeviceSetup.Clients.GetClientDeviceProperty(Pnp, 1, BaseConstants.PROP_DEVICE_SERIALNUMBER));
            // The property request to address 1 returns null, while the RSSI of index 0 stays at
            // its last value.
            Assert.Equal((sbyte)-48, Manager.Connection.Clients.GetRSSI(0));
            // The page stops the live view (before a record): the absent client sends no last frame.
            Stopwatch watch = Stopwatch.StartNew();
            Assert.True(await Manager.Measure.StopDataReading());
            // The stop must finish sooner than the STREAM_STOPPED timeout, since the absent client
            // never sends a last frame.
            Assert.True(watch.ElapsedMilliseconds < CommunicationBase.TIMEOUTS[CommunicationBase.STREAM_STOPPED]);

            // Back and streaming again: the disturbance is over; gone while not streaming, the client is lost.
            m_hub.ConnectClient(m_client);
            Assert.True(SpinWait.SpinUntil(() => Manager.Connection.IsCompatibleClientAndSensorConnected(0), Wait));
            Assert.True(Manager.Measure.StartDataReading());
            // Streaming again ends the disturbance with a second event, NoDisturbance.
            Assert.True(SpinWait.SpinUntil(() => disturbances.Count == 2, Wait));
            Assert.Equal(CommunicationInterruptionType.NoDisturbance, disturbances.Last());
            Assert.True(SpinWait.SpinUntil(() => Manager.Measure.IsDataStreamingStarted(0), Wait));
            Assert.True(await Manager.Measure.StopDataReading());
            m_hub.DisconnectClient(m_client);
            Assert.True(await Within(lost.Task));
            // Leaving while not streaming counts as a lost device and adds no further disturbance,
            // so the count stays at 2.
            Assert.Equal(2, disturbances.Count);
        }

        [Fact]
        public async Task RequestToClientOutOfRangeTimesOut()
        {
            Assert.True(await ConnectAsync(m_client));
            // The client no longer answers, so the request can only end by timeout, here lowered
            // to 300 ms.
            m_client.InRange = false;
            CommunicationBase.TIMEOUTS[CommunicationBase.CMD_GETDEVICEPROPERTY] = 300;
            try
            {
                Stopwatch watch = Stopwatch.StartNew();

                Assert.Null(await Manager.DeviceSetup.Clients.GetClientDeviceProperty(Pnp, 1, BaseConstants.PROP_DEVICE_SERIALNUMBER));

                // At least 250 ms shows the call waited for the timeout rather than failing at
                // once; the upper bound leaves room for a slow machine.
                Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);
            }
            finally
            {
                // Removing the entry means later tests no longer use the 300 ms timeout.
                CommunicationBase.TIMEOUTS.Remove(CommunicationBase.CMD_GETDEVICEPROPERTY);
            }
        }

        [Fact]
        public async Task ReplyWithBadChecksumIsRefused()
        {
            await OpenHubAsync();
            CommunicationBase.TIMEOUTS[CommunicationBase.CMD_GETDEVICEPROPERTY] = 300;
            try
            {
                // Only the next reply is corrupted, so the second request gets a valid answer.
                m_hub.CorruptNextReply = true;

                byte[] refused = await Manager.DeviceSetup.Master.GetMasterDeviceProperty(Pnp, BaseConstants.PROP_DEVICE_HWVERSION);
                byte[] next = await Manager.DeviceSetup.Master.GetMasterDeviceProperty(Pnp, BaseConstants.PROP_DEVICE_HWVERSION);

                Assert.Null(refused);
                // The refused reply comes back as null and the following request still reads "v2",
                // so one bad checksum does not break the exchange that comes after it.
                Assert.Equal("v2", Text(next));
            }
            finally
            {
                CommunicationBase.TIMEOUTS.Remove(CommunicationBase.CMD_GETDEVICEPROPERTY);
            }
        }
    }
}
