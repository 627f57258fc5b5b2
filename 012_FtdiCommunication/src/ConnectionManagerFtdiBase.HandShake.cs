/*
 * Handles device events reported during the handshake phase of an FTDI-based USB connection. It
 * keeps the per-connection flag arrays on the Communication object in step as clients and sensor
 * sets appear or disappear. A client address, read from the payload or from the event's Address
 * field, is turned into a connection index into the Found, Ready, Compatible and Plugged arrays.
 * Connect events try to reach a compatible client and then its sensor set, and disconnect events
 * clear the flags. The resulting state goes to NotifyForNewHandshakeState and
 * NotifyForNewHandshakeInfo, and a per-index lock and running flag block a second concurrent
 * sensor attempt on the same connection.
 */
using System;
using Helpers;
using TT_FTD2XX_NET;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace FtdiCommunication
{
    public abstract partial class ConnectionManagerFtdiBase
    {
        /// <summary>
        /// Dispatches on evtTransaction.Event to one of five branches; any other event value falls
        /// through and does nothing. Being async void, nothing awaits this handler, so every
        /// exception has to be caught inside it, which the outer try/catch does. Several awaits run
        /// in sequence here, so two events for the same connection can interleave between them.
        /// </summary>
        private async void OnEventTransactionWhileHandshake(TransactionEvent evtTransaction)
        {
            // A null event is ignored silently rather than logged.
            if (evtTransaction == null) return;

            // Everything below runs inside one try so that a failure in any branch, including the
            // notification awaits, ends in the log call at the bottom instead of escaping the
            // event.
            try
            {
                // Client connected: the client address is read from the first two bytes of the
                // payload, not from the event's Address field as in the sensor branches.
                if (evtTransaction.Event == CommunicationBase.EVT_CLIENTCONNECTED)
                {
                    // ConvertBytesTo reads a ushort at offset 0 using the configured
                    // CommunicationEndianess, so the byte order must match what the device sends.
                    ushort usClntAddr = TransferData.ConvertBytesTo<ushort>(evtTransaction.PayloadData,
                        0, CommunicationEndianess);

                    // Addresses above ConnectionCount are dropped without any notification;
                    // address equal to ConnectionCount is still accepted.
                    if (usClntAddr <= ConnectionCount)
                    {
                        // The same index is used for every flag array below, so all those arrays
                        // must be laid out per connection in the same order.
                        int nClntIdx = ClientIndexFromAddress(usClntAddr);

                        // The bounds check guards only FoundClients; ReadyClients and
                        // CompatibleClients are indexed later without their own check.
                        if (Communication.FoundClients != null && nClntIdx < Communication.FoundClients.Length)
                        { Communication.FoundClients[nClntIdx] = true; }

                        // try to establish a connection with this client on the same USB master device
                        bool checkClient = await Communication.
                            TryConnectCompatibleClient(CurrentUSBMasterInfo.PnPDeviceId, usClntAddr, Communication.CancelOperationTokenSource.Token);

                        // The sensor set is only tried when the client handshake succeeded; a
                        // failed client still reaches the generic UI notification further down.
                        if (checkClient)
                        {
                            // State notification comes before the info notification so listeners
                            // see FoundCompatibleDevice before the Ready/Compatible flags for this
                            // index.
                            await NotifyForNewHandshakeState(nClntIdx, DeviceType.Client, HandshakeState.FoundCompatibleDevice);

                            // notify UI control to show the devices currently handshaked
                            if (Communication.ConnectionScreenCtrl != null)
                            {
                                // The UI keys count from the other end of the array: with 4 found
                                // clients, index 0 maps to key index 3 and index 3 to key index 0.
                                int rc = Communication.FoundClients.Length - nClntIdx - 1;
                                await NotifyForNewHandshakeInfo(DeviceType.Client, Communication.MASTERID,
                                    Communication.CLIENTKEY(rc), Communication.SENSORKEY(rc),
                                    Communication.ReadyClients[nClntIdx], Communication.CompatibleClients[nClntIdx]);
                            }
                            else
                            {
                                // Without a connection screen the plain index string is sent for
                                // both the client and sensor key.
                                await NotifyForNewHandshakeInfo(DeviceType.Client, Communication.MASTERID,
                                    nClntIdx.ToString(), nClntIdx.ToString(),
                                    Communication.ReadyClients[nClntIdx], Communication.CompatibleClients[nClntIdx]);
                            }

                            // now try to connect to current sensor device set
                            if (Communication.PluggedSensors != null && nClntIdx < Communication.PluggedSensors.Length &&
                                Communication.PluggedSensors[nClntIdx])
                            {
                                // sync. access to the method for every connection to avoid race conditions/deadlocks
                                lock (m_arrAsyncConnectCompatibleSensorsLock[nClntIdx])
                                {
                                    // Another attempt for this index is already running, so this
                                    // one leaves the whole handler at once; the UI notifications
                                    // after this block are then not sent for this event.
                                    if (m_arrIsAsyncTryConnectCompatibleSensorsRunning[nClntIdx])
                                    { return; }
                                    else
                                    { m_arrIsAsyncTryConnectCompatibleSensorsRunning[nClntIdx] = true; }
                                }

                                try
                                {
                                    // The flag is set before this await because an await cannot
                                    // run inside a lock; the lock only guards the check-and-set.
                                    bool checkSensor = await Communication.
                                        TryConnectCompatibleSensor(CurrentUSBMasterInfo.PnPDeviceId, usClntAddr, Communication.CancelOperationTokenSource.Token);

                                    // On success the device set is connected first and only then
                                    // is the sensor reported as found, so listeners are told after
                                    // ConnectCurrentDeviceSet has finished.
                                    if (checkSensor)
                                    {
                                        // connect first device set for the motion detection in FtdiDevice.DeviceInfo_DeviceEvent() event
                                        await ConnectCurrentDeviceSet(true);

                                        await NotifyForNewHandshakeState(nClntIdx, DeviceType.Sensor, HandshakeState.FoundCompatibleDevice);
                                    }
                                    else
                                    {
                                        // Clearing the plugged flag makes later client-connected
                                        // events skip the sensor attempt until an
                                        // EVT_SENSORCONNECTED sets it again.
                                        if (Communication.PluggedSensors != null && nClntIdx < Communication.PluggedSensors.Length)
                                        { Communication.PluggedSensors[nClntIdx] = false; } // don't try again while this connection lives
                                    }
                                }
                                finally
                                {
                                    // and now, whatever happened before, allow the next connection establishment
                                    m_arrIsAsyncTryConnectCompatibleSensorsRunning[nClntIdx] = false;
                                }
                            }
                        }

                        // notify UI control to show the devices currently handshaked
                        if (Communication.ConnectionScreenCtrl != null)
                        {
                            // Client and sensor key indexes are computed from two different
                            // arrays, so they only agree when FoundClients and PluggedSensors have
                            // the same length.
                            int rc = Communication.FoundClients.Length - nClntIdx - 1,
                                rs = Communication.PluggedSensors.Length - nClntIdx - 1;
                            await NotifyForNewHandshakeInfo(DeviceType.Client, Communication.MASTERID,
                                Communication.CLIENTKEY(rc), Communication.SENSORKEY(rc),
                                Communication.ReadyClients[nClntIdx], Communication.CompatibleClients[nClntIdx]);
                            await NotifyForNewHandshakeInfo(DeviceType.Sensor, Communication.MASTERID,
                                Communication.CLIENTKEY(rs), Communication.SENSORKEY(rs),
                                Communication.ReadySensors[nClntIdx], Communication.CompatibleSensors[nClntIdx]);
                        }
                        else
                        {
                            // Both client and sensor info are sent on every client-connected
                            // event, whatever the outcome of the attempts above.
                            await NotifyForNewHandshakeInfo(DeviceType.Client, Communication.MASTERID, 
                                nClntIdx.ToString(), nClntIdx.ToString(), 
                                Communication.ReadyClients[nClntIdx], Communication.CompatibleClients[nClntIdx]);
                            await NotifyForNewHandshakeInfo(DeviceType.Sensor, Communication.MASTERID,
                                nClntIdx.ToString(), nClntIdx.ToString(),
                                Communication.ReadySensors[nClntIdx], Communication.CompatibleSensors[nClntIdx]);
                        }
                    }
                }   // end if event is device connected
                else 
                if (evtTransaction.Event == CommunicationBase.EVT_CLIENTDISCONNECTED)
                {
                    // devices is already disconnected, can only handle disconnect device set in either case
                    ushort usClntAddr = TransferData.ConvertBytesTo<ushort>(evtTransaction.PayloadData,
                        0, CommunicationEndianess);

                    // Client disconnected: the same address check as the connect branch;
                    // out-of-range addresses are ignored.
                    if (usClntAddr <= ConnectionCount)
                    {
                        int nClntIdx = ClientIndexFromAddress(usClntAddr);
                        // All three client arrays are checked before any is cleared, so either all
                        // flags for this index are reset or none.
                        if (Communication.ReadyClients != null && nClntIdx < Communication.ReadyClients.Length &&
                            Communication.CompatibleClients != null && nClntIdx < Communication.CompatibleClients.Length &&
                            Communication.FoundClients != null && nClntIdx < Communication.FoundClients.Length)
                        {
                            Communication.FoundClients[nClntIdx] = false;
                            Communication.ReadyClients[nClntIdx] = false; // disconnected devices, should be in false state
                            Communication.CompatibleClients[nClntIdx] = false;
                        }

                        // While data is being received, only the disturbance is reported and the
                        // sensor flags are left as they are; handshake notifications and sensor
                        // clearing happen only when idle.
                        if (IsListeningForData)
                        {
                            // communication interruption will be notified from corresponding node
                            NotifyForDisturbedCommunication(nClntIdx, CommunicationInterruptionType.ClientDisconnected);
                        }
                        else
                        {
                            // When idle, a lost client also counts as a lost sensor set: the
                            // client is reported first, then the sensor flags are cleared and the
                            // sensor is reported lost.
                            await NotifyForNewHandshakeState(nClntIdx,
                                                             DeviceType.Client,
                                                             HandshakeState.LostDevice);

                            // notify UI control to show the devices currently handshaked
                            if (Communication.ConnectionScreenCtrl != null)
                            {
                                int ri = Communication.FoundClients.Length - nClntIdx - 1;
                                await NotifyForNewHandshakeInfo(DeviceType.Client, Communication.MASTERID,
                                    Communication.CLIENTKEY(ri), Communication.SENSORKEY(ri),
                                    Communication.ReadyClients[nClntIdx], Communication.CompatibleClients[nClntIdx]);
                            }
                            else
                            {
                                await NotifyForNewHandshakeInfo(DeviceType.Client, Communication.MASTERID,
                                    nClntIdx.ToString(), nClntIdx.ToString(),
                                    Communication.ReadyClients[nClntIdx], Communication.CompatibleClients[nClntIdx]);
                            }

                            // Sensor flags are cleared here together with PluggedSensors, so a
                            // reconnecting client will not try the sensor set until a
                            // sensor-connected event arrives.
                            if (Communication.ReadySensors != null && nClntIdx < Communication.ReadySensors.Length &&
                                Communication.CompatibleSensors != null && nClntIdx < Communication.CompatibleSensors.Length &&
                                Communication.PluggedSensors != null && nClntIdx < Communication.PluggedSensors.Length)
                            {
                                Communication.PluggedSensors[nClntIdx] = false;
                                Communication.ReadySensors[nClntIdx] = false; // disconnected devices, should be in false state
                                Communication.CompatibleSensors[nClntIdx] = false;
                            }

                            await NotifyForNewHandshakeState(nClntIdx,
                                                             DeviceType.Sensor,
                                                             HandshakeState.LostDevice);

                            // notify UI control to show the devices currently handshaked
                            if (Communication.ConnectionScreenCtrl != null)
                            {
                                // Reversed key index as in the connect branch, computed from
                                // PluggedSensors for the sensor entry.
                                int ri = Communication.PluggedSensors.Length - nClntIdx - 1;
                                await NotifyForNewHandshakeInfo(DeviceType.Sensor, Communication.MASTERID,
                                    Communication.CLIENTKEY(ri), Communication.SENSORKEY(ri),
                                    Communication.ReadySensors[nClntIdx], Communication.CompatibleSensors[nClntIdx]);
                            }
                            else
                            {
                                await NotifyForNewHandshakeInfo(DeviceType.Sensor, Communication.MASTERID,
                                    nClntIdx.ToString(), nClntIdx.ToString(),
                                    Communication.ReadySensors[nClntIdx], Communication.CompatibleSensors[nClntIdx]);
                            }
                        }   // end if is currently busy with motion detection or if everything is idle
                    }
                }   // end if event is device disconnected
                else
                if (evtTransaction.Event == CommunicationBase.EVT_SENSORCONNECTED)
                {
                    // Sensor connected: this branch uses the event's Address field directly and
                    // leaves the handler for addresses above ConnectionCount.
                    if (evtTransaction.Address > ConnectionCount) return;

                    // Same address-to-index mapping as for clients, so sensor flags share the
                    // client's slot.
                    int nClntIdx = ClientIndexFromAddress(evtTransaction.Address);

                    // Marked as plugged before the attempt, so a later client-connected event for
                    // this index will also try the sensor set.
                    if (Communication.PluggedSensors != null && nClntIdx < Communication.PluggedSensors.Length)
                    { Communication.PluggedSensors[nClntIdx] = true; }

                    // sync. access to the method for every connection to avoid race conditions/deadlocks
                    lock (m_arrAsyncConnectCompatibleSensorsLock[nClntIdx])
                    {
                        // Same guard as in the client branch; a duplicate sensor event while an
                        // attempt runs returns without notifying the UI.
                        if (m_arrIsAsyncTryConnectCompatibleSensorsRunning[nClntIdx])
                        { return; }
                        else
                        { m_arrIsAsyncTryConnectCompatibleSensorsRunning[nClntIdx] = true; }
                    }

                    try
                    {
                        // now try to connect the sensor device set that is plugged in dynamically 
                        bool checkSensor = await Communication.
                            TryConnectCompatibleSensor(CurrentUSBMasterInfo.PnPDeviceId, evtTransaction.Address, Communication.CancelOperationTokenSource.Token);

                        if (checkSensor)
                        {
                            // Unlike the client branch, a failed attempt here leaves
                            // PluggedSensors set, so the next client-connected event retries the
                            // sensor set.
                            await ConnectCurrentDeviceSet(true);

                            await NotifyForNewHandshakeState(nClntIdx, DeviceType.Sensor, HandshakeState.FoundCompatibleDevice);
                        }
                    }
                    finally
                    {
                        // and now, whatever happened before, allow the next connection establishment
                        m_arrIsAsyncTryConnectCompatibleSensorsRunning[nClntIdx] = false;
                    }

                    // notify UI control to show the devices currently handshaked
                    if (Communication.ConnectionScreenCtrl != null)
                    {
                        // Sent whether or not the attempt succeeded, so the UI always gets the
                        // current Ready/Compatible values for this sensor slot.
                        int rs = Communication.PluggedSensors.Length - nClntIdx - 1;
                        await NotifyForNewHandshakeInfo(DeviceType.Sensor, Communication.MASTERID,
                            Communication.CLIENTKEY(rs), Communication.SENSORKEY(rs),
                            Communication.ReadySensors[nClntIdx], Communication.CompatibleSensors[nClntIdx]);
                    }
                    else
                    {
                        await NotifyForNewHandshakeInfo(DeviceType.Sensor, Communication.MASTERID,
                            nClntIdx.ToString(), nClntIdx.ToString(),
                            Communication.ReadySensors[nClntIdx], Communication.CompatibleSensors[nClntIdx]);
                    }
                }   // end if event is sensor set connected
                else
                if (evtTransaction.Event == CommunicationBase.EVT_SENSORDISCONNECTED)
                {
                    // Sensor disconnected: addresses above ConnectionCount are ignored.
                    if (evtTransaction.Address > ConnectionCount) return;

                    int nClntIdx = ClientIndexFromAddress(evtTransaction.Address);

                    // A second check on the computed index; only indexes below ConnectionCount are
                    // handled.
                    if (nClntIdx < ConnectionCount)
                    {
                        if (Communication.ReadySensors != null && nClntIdx < Communication.ReadySensors.Length &&
                            Communication.CompatibleSensors != null && nClntIdx < Communication.CompatibleSensors.Length &&
                            Communication.PluggedSensors != null && nClntIdx < Communication.PluggedSensors.Length)
                        {
                            Communication.PluggedSensors[nClntIdx] = false;
                            Communication.ReadySensors[nClntIdx] = false; // disconnected devices, should be in false state
                            Communication.CompatibleSensors[nClntIdx] = false;
                        }

                        // Same split as for clients: during data reception only the disturbance is
                        // reported, otherwise the loss is shown as a handshake state change.
                        if (IsListeningForData)
                        {
                            // communication interruption will be notified from corresponding node
                            NotifyForDisturbedCommunication(nClntIdx, CommunicationInterruptionType.SensorDisconnected);
                        }
                        else
                        {
                            await NotifyForNewHandshakeState(nClntIdx,
                                                             DeviceType.Sensor,
                                                             HandshakeState.LostDevice);

                            // notify UI control to show the devices currently handshaked
                            if (Communication.ConnectionScreenCtrl != null)
                            {
                                int rs = Communication.PluggedSensors.Length - nClntIdx - 1;
                                await NotifyForNewHandshakeInfo(DeviceType.Sensor, Communication.MASTERID,
                                    Communication.CLIENTKEY(rs), Communication.SENSORKEY(rs),
                                    Communication.ReadySensors[nClntIdx], Communication.CompatibleSensors[nClntIdx]);
                            }
                            else
                            {
                                await NotifyForNewHandshakeInfo(DeviceType.Sensor, Communication.MASTERID,
                                    nClntIdx.ToString(), nClntIdx.ToString(),
                                    Communication.ReadySensors[nClntIdx], Communication.CompatibleSensors[nClntIdx]);
                            }
                        }
                    }
                }   // end if event is sensor set disconnected
                else if (evtTransaction.Event == CommunicationBase.EVT_FILELISTUPDATED)
                {
                    // File list update: the Address field is used as the index as is, without
                    // ClientIndexFromAddress, and passed on as the client id.
                    int nClntIdx = evtTransaction.Address;
                    if (nClntIdx <= ConnectionCount)
                    {
                        // For this event the ErrorFlag field tells that the device could not
                        // update the file list; it reaches the listeners as isError.
                        bool bFilesPresent = evtTransaction.ErrorFlag;
                        // The payload is read as text in the configured byte order and passed on
                        // unparsed.
                        string strFileList = TransferData.ByteArrayToString(evtTransaction.PayloadData, false, CommunicationEndianess);

                        // The master id and index are cast to ushort for the listener call.
                        await NotifyForFileListInfoUpdated((ushort)Communication.MASTERID, (ushort)nClntIdx, strFileList, bFilesPresent);
                    }
                }   // end if event contains file list update
            }
            catch (Exception ex)
            {
                // catch all exceptions in this event -> otherwise l'Nexus2 communication driver will freeze(!) in case of
                // event was raised from it and exception wasn't handled(!)
                await Logger.LogExceptionAsync("OnEventTransactionWhileHandshake() failed unexpected!", ex);
            }
        }   // end OnEventTransactionWhileHandshake
    }
}
