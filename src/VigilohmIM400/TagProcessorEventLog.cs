#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.DeviceDrivers.VigilohmIM400
{
    /// <summary>
    /// Codes read from the high byte of an event record. The preventive variants of the non-alarm
    /// codes are 32 higher, for example 33 and 65.
    /// </summary>
    public enum EventCode
    {
        None,
        PreventiveInsulationAlarm = 01,
        InsulationAlarm = 02,
        Nominal = 33,
        TransientInsulationAlarm = 34,
        AcknowledgedInsulationAlarm = 35,
        InjectionDisabled = 36,
        OverCapacitance = 37,
        Overvoltage = 38,
        ProductError = 39,
        PowerFailureOrPowerCycle = 40,
        PreventiveNominal = 65,
        PreventiveTransientInsulationAlarm = 66,
        PreventiveAcknowledgedInsulationAlarm = 67,
        PreventiveInjectionDisabled = 68,
        PreventiveOverCapacitance = 69,
        PreventiveOvervoltage = 70,
        PreventiveProductError = 71,
        PreventivePowerFailureOrPowerCycle = 72
    }

    /// <summary>
    /// Reads the IM400 event log over Modbus and pairs start and end records into log events. The
    /// read position persists in a static cookie.
    /// </summary>
    public class TagProcessorEventLog : TagProcessor
    {
        private const int IM400EventEntryTypeId = 4;
        private const ushort EventHeaderAddress = 0x4E1C;
        private const ushort EventRecordStartAddress = 0x4E22;
        /// <summary>
        /// A record is 12 registers and one read carries 10 records, so a full block is 120
        /// registers.
        /// </summary>
        private const int RecordLength = 12;
        /// <summary>
        /// No more than 60 records are read per poll. The same 60 also bounds record positions when
        /// they wrap.
        /// </summary>
        private const int DefaultEventReadRequest = 60;
        private const int NumberOfRecordsInBlock = 10;
        private const ushort HistorySize = 60;
        private const ushort MaxEntryNumber = 65535; //0xFFFF;
        private const ushort UnknownHandle = 30000;

        /// <summary>
        /// Static, so every event-log processor in the process shares one cookie. Bits 32 to 47
        /// hold the save position of the last decoded record.
        /// </summary>
        private static ulong s_lastKnownRecordCookie;

        public ushort ActualNumberOfEvents { get; set; }
        public ushort MostRecentEventNumber { get; set; }
        public ushort FirstEventEntryNumber { get; set; }
        public ushort LastKnownEventNumber { get; set; }
        public int PendingEventCount { get; set; }

        /// <summary>
        /// TagProcessorEventLog class is used to get the Event logs.
        /// </summary>
        /// <param name="tag">Event log tag name</param>
        public TagProcessorEventLog(String tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Log setup only loads the stored cookie.
        /// </summary>
        public override ResultFromPlugin InitializeLogConfiguration(IDevice device)
        {
            return RetrieveCookieFromTranslator(device);
        }

        /// <summary>
        /// This method used to retrieve the translator.
        /// </summary>
        /// <param name="device">IDevice instance to read the data from</param>
        /// <returns>Returns result from the plugin indicating success or failure.</returns>
        /// <remarks>
        /// Translator is a connection between driver and device.
        /// Contain all information about device entries.
        /// </remarks>
        public ResultFromPlugin RetrieveCookieFromTranslator(IDevice device)
        {
            // A null device gives null rather than a status result.
            if (device == null)
            {
                return null;
            }

            ResultToPlugin resultToPluginBase = device.Send(new RequestFromPluginLogInfo(null, new[]
            {
                IM400EventEntryTypeId
            }));
            if (!resultToPluginBase.IsOkay)
            {
                return new ResultFromPluginJustStatus(resultToPluginBase.Status);
            }

            var result = resultToPluginBase as ResultToPluginCookies;
            if (result == null)
            {
                return new ResultFromPluginJustStatus(CompletionStatus.BadDevice);
            }

            ulong cookieValue;

            // Without a stored cookie for this entry type, the previous cookie and
            // LastKnownEventNumber stay as they were, and the call still reports Success.
            if (result.Cookies != null && result.Cookies.TryGetValue(IM400EventEntryTypeId, out cookieValue))
            {
                s_lastKnownRecordCookie = cookieValue;
                LastKnownEventNumber = GetLastPositionFromCookie();
            }

            return new ResultFromPluginJustStatus(CompletionStatus.Success);
        }

        /// <summary>
        /// This method used to get event log records from the IM400 device.
        /// </summary>
        /// <param name="device">IDevice instance to read the data from</param>
        /// <param name="maxNumberOfEntries">Maximum number of entries in a record</param>
        /// <param name="doDownload">Boolean value to indicate whether to downloading or not</param>
        /// <returns>Returns result from the plugin indicating success or failure.</returns>
        /// <remarks>
        /// PollLog method will be called when UDF polls the log for downloading the event records.
        /// </remarks>
        public override ResultFromPlugin PollLog(IDevice device, int maxNumberOfEntries, bool doDownload)
        {
            CompletionStatus status = CompletionStatus.Success;
            ResultFromPluginRecord[] records = null;
            int missingRecords = 0;

            // The cookie is reloaded on every poll, so LastKnownEventNumber follows what the host
            // last stored.
            status = RetrieveCookieFromTranslator(device).Status;
            if (device == null || status != CompletionStatus.Success)
            {
                return new ResultFromPluginJustStatus(status);
            }

            // A failed header read, an empty log or no new events all produce an empty poll
            // result, not an error status.
            if (RequestEventLogHeader(device) == CompletionStatus.Success)
            {
                if (ActualNumberOfEvents != 0 && MostRecentEventNumber != 0)
                {
                    if (LastKnownEventNumber != MostRecentEventNumber)
                    {
                        RequestFromPlugin[] recordRequests = GetNewRecordRequest();
                        if (recordRequests.Length != 0)
                        {
                            ResultSetToPlugin response = device.Send(new RequestSetFromPlugin(recordRequests));
                            records = GetRecordsFromResponse(device, response);
                            // Missing records are the pending count minus the decoded count. When
                            // nothing is decoded, the missing count is 0, not the full pending
                            // count.
                            missingRecords = ((records == null || records.Length == 0) ? 0 : PendingEventCount - records.Length);
                        }
                    }
                }
            }
            return new ResultFromPluginLogPoll(null, missingRecords, records);
        }

        /// <summary>
        /// Event log header contains the actual numbers of events stored in a device,
        /// Most recent event entry number and First Event Entry Number number
        /// </summary>
        /// <param name="device">IDevice instance to read the data from</param>
        /// <returns>Returns status</returns>
        public CompletionStatus RequestEventLogHeader(IDevice device)
        {
            if (device == null)
            {
                return CompletionStatus.NotOkay;
            }

            // Eighteen header registers are read. The event count is taken at offset 2, the most
            // recent entry at 5 and the first entry at 6.
            ResultToPlugin resultToPluginBase = device.Send(
                                new RequestFromPluginModbusRead(EventHeaderAddress, 2 * 9));
            if (resultToPluginBase.IsOkay)
            {
                var value = (resultToPluginBase as ResultToPluginRegisters).Value;
                ActualNumberOfEvents = (ushort)ModbusUtilities.GetUInt32(value, 2);
                MostRecentEventNumber = (ushort)ModbusUtilities.GetUInt16(value, 5);
                // Only a successful read updates these fields and the poll time; a failure leaves
                // the previous header values in place.
                FirstEventEntryNumber = (ushort)ModbusUtilities.GetUInt16(value, 6);
                ((DeviceIM400)device.Device).LastEventHeaderPollTicks = DateTime.Now.Ticks;
                return resultToPluginBase.Status;
            }
            return resultToPluginBase.Status;
        }

        /// <summary>
        /// Returns all new records request based on device availability.
        /// </summary>
        /// <returns>Array of Modbus request frames</returns>
        public RequestFromPlugin[] GetNewRecordRequest()
        {
            var requests = new List<RequestFromPlugin>();
            KeyValuePair<int, int> recordInfo = GetEventCountAndEventStartAddress();
            // PendingEventCount is also read later by GetRecordFromValidBlock and PollLog, so it
            // must be set here before the requests are sent.
            PendingEventCount = recordInfo.Key;
            var startAddress = (ushort)recordInfo.Value;

            const ushort length = RecordLength * NumberOfRecordsInBlock; // register length (10 records * 12 registers)

            // Whole 10-record blocks come first, then the remainder. For example, 25 events at
            // address A give reads of 120 registers at A and A+120, then 60 registers at A+240.
            int blockCount = PendingEventCount / NumberOfRecordsInBlock;
            for (int i = 0; i < blockCount; i++)
            {
                requests.Add(new RequestFromPluginModbusRead(startAddress, length));
                startAddress += length;
            }

            int lastBlockEventCount = PendingEventCount % NumberOfRecordsInBlock;
            if (lastBlockEventCount > 0)
            {
                var recordLength = (ushort)(lastBlockEventCount * RecordLength);
                requests.Add(new RequestFromPluginModbusRead(startAddress, recordLength));
            }
            return requests.ToArray();
        }

        /// <summary>
        /// Used to calculate how many records need to be download and the start address
        /// </summary>
        /// <returns>No. of events and address pair</returns>
        public KeyValuePair<int, int> GetEventCountAndEventStartAddress()
        {
            int eventCount = 0;
            int startAddress = EventRecordStartAddress;

            // With no known position, the start depends on whether the device's entry number has
            // passed 60.
            if (LastKnownEventNumber == 0)
            {
                // For example, most recent 70 and first 65 give 6 events since the power cycle.
                // Since 70 > 60, this reads 54 events starting at position 6, which is address
                // 0x4E22 + 72.
                int recordedEventsAfterLastPowerCycle = MostRecentEventNumber - FirstEventEntryNumber + 1;
                if (MostRecentEventNumber > DefaultEventReadRequest)
                {
                    eventCount = DefaultEventReadRequest - recordedEventsAfterLastPowerCycle;
                    startAddress = startAddress + (recordedEventsAfterLastPowerCycle * RecordLength);
                }
                else
                {
                    // Otherwise all events the device reports are read, capped at 60.
                    eventCount = ActualNumberOfEvents;
                }
                eventCount = eventCount > DefaultEventReadRequest ? DefaultEventReadRequest : eventCount;
            }
            else
            {
                int recordedEventsAfterLastPowerCycle = MostRecentEventNumber - FirstEventEntryNumber + 1;
                // Both distances are measured from 65535, and their difference is how far the
                // newest entry has moved past the last known one. For example, last 100 and most
                // recent 105 give 65435 - 65430 = 5. If the newest entry is not higher, the count
                // stays 0.
                int eventsRecordedBeforeLastPowerCycle = MaxEntryNumber - LastKnownEventNumber;
                int eventsRecordedAfterLastPowerCycle = MaxEntryNumber - MostRecentEventNumber;
                if (eventsRecordedBeforeLastPowerCycle > eventsRecordedAfterLastPowerCycle)
                {
                    eventCount = eventsRecordedBeforeLastPowerCycle - eventsRecordedAfterLastPowerCycle;
                }

                int lastEventPosition = 0;
                // Counts back from the newest record. For example, 6 records since the power cycle
                // and 5 new ones give position 1.
                if (eventCount <= recordedEventsAfterLastPowerCycle)
                {
                    lastEventPosition = recordedEventsAfterLastPowerCycle - eventCount;
                }
                else
                {
                    // When more records are new than were recorded since the power cycle, only the
                    // excess is read, from the end of the 60-record area. For example, 6 recorded
                    // and 8 new give 2 records at position 58.
                    int extraEventCount = eventCount - recordedEventsAfterLastPowerCycle;
                    lastEventPosition = DefaultEventReadRequest - extraEventCount;
                    eventCount = extraEventCount == 0 ? eventCount : extraEventCount;
                }

                eventCount = eventCount > DefaultEventReadRequest ? DefaultEventReadRequest : eventCount;
                // Position 60 wraps to 0, so the address stays within the 60-record area.
                lastEventPosition = lastEventPosition == DefaultEventReadRequest ? 0 : lastEventPosition;
                startAddress = EventRecordStartAddress + (lastEventPosition * RecordLength);
            }
            return new KeyValuePair<int, int>(eventCount, startAddress);
        }

        /// <summary>
        /// Convert response to records based on Modbus format.
        /// </summary>
        /// <param name="device">IDevice instance to read the data from</param>
        /// <param name="response">Response from the device</param>
        /// <returns>Received records</returns>
        /// <remarks>
        /// Device supports max 60 records so device will not return a whole 60 records using one subrequest.
        /// Request will split to 10 records and Subrequest create based on this splited data.
        /// This method will be used to accumulate the all the subrequest data to get the valid block.
        /// </remarks>
        public ResultFromPluginRecord[] GetRecordsFromResponse(IDevice device, ResultSetToPlugin response)
        {
            List<ResultFromPluginRecord> records = new List<ResultFromPluginRecord>();
            if (response != null)
            {
                // Registers of successful sub-responses are concatenated in request order. A
                // failed sub-response is skipped, so the records after it move up.
                var registers = new List<short>();
                foreach (var resultToPlugin in response.Responses)
                {
                    if (resultToPlugin.Status == CompletionStatus.Success)
                    {
                        registers.AddRange(
                            (resultToPlugin as ResultToPluginRegisters).Value);
                    }
                }
                // A null response gives an empty array.
                records = GetRecordFromValidBlock(device, registers.ToArray()).ToList<ResultFromPluginRecord>();
            }
            return records.ToArray();
        }

        /// <summary>
        /// Create a new record based on data block
        /// </summary>
        /// <param name="device">IDevice instance to read the data from</param>
        /// <param name="dataBlock">Data Block</param>
        /// <returns>Array of records</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public ResultFromPluginRecord[] GetRecordFromValidBlock(IDevice device, short[] dataBlock)
        {
            if (dataBlock == null)
            {
                return null;
            }
            var records = new List<LogRecordEvent>();

            // This device-held map from start tag to entry id persists across polls, so an end
            // record can find a start that was read in an earlier poll.
            Dictionary<int, string> primaryEventCause = ((DeviceIM400)device.Device).PrimaryEventCause;
            var position = 0;
            // Reads at most PendingEventCount records and stops early when the data is exhausted.
            for (int eventNo = 0; eventNo < PendingEventCount; eventNo++)
            {
                if (dataBlock.Length == position)
                {
                    break;
                }

                // The first register is the save position. Zero marks an empty slot, and the
                // remaining 11 registers of that record are skipped.
                var savePos = (ushort)dataBlock[position++];
                if (savePos == 0)
                {
                    position += RecordLength - 1;
                    continue;
                }

                // The cookie ends up holding the save position of the last non-empty record
                // decoded.
                StoreLastPositionToCookie(savePos);

                //Get TimeStamp
                var dateTime = new[]
                {
                                                        (ushort)dataBlock[position++], (ushort)dataBlock[position++],
                                                        (ushort)dataBlock[position++], (ushort)dataBlock[position++]
                                                    };

                // The event code is the high byte of this register; its low byte and the whole
                // option register after it are not used.
                var eventCode = (ushort)((ushort)(dataBlock[position++]) >> 8);
                position++; // OptionByte ignoring
                var eventValue = new[]
                {
                    (ushort)dataBlock[position++], (ushort)dataBlock[position++],(ushort)dataBlock[position++],
                    (ushort)dataBlock[position++]
                };

                // The last register is the event tag. An odd tag starts an event, and the even tag
                // one above it ends that event.
                var eventTag = (ushort)dataBlock[position++];

                Timestamp eventTimestamp = GetEventTimestamp(device.GetTimesyncInfo(), dateTime);
                string primaryEventEffect = GetEventCauseValue(eventCode, eventValue);
                string secondaryEventEffect = GetEventEffectValue(eventCode);

                if (eventTag % 2 == 1)
                {
                    // Primary event
                    string entryID = (10000 + eventCode).ToString(CultureInfo.InvariantCulture);
                    // The entry id is 10000 plus the code, so code 2 gives "10002".
                    records.Add(new LogRecordEvent(eventTimestamp, eventTag, IM400EventEntryTypeId, s_lastKnownRecordCookie, 22u, 0, entryID, "H:" + entryID, primaryEventEffect, "H:" + entryID, secondaryEventEffect));

                    // Only the first start for a tag is remembered; a repeated start keeps the
                    // older entry id.
                    if (!primaryEventCause.ContainsKey(eventTag))
                    {
                        primaryEventCause.Add(eventTag, entryID);
                    }
                }
                else
                {
                    string entryID = string.Empty;
                    // An end record whose start was never seen produces no record. A matched end
                    // is reported under the start's tag and entry id, and the pair is then
                    // forgotten.
                    if (primaryEventCause.TryGetValue(eventTag - 1, out entryID))
                    {
                        records.Add(new LogRecordEvent(eventTimestamp, (ushort)(eventTag - 1),
                            IM400EventEntryTypeId, s_lastKnownRecordCookie, 38u, 0, entryID, "H:" + entryID, primaryEventEffect, "H:" + entryID, secondaryEventEffect));
                        primaryEventCause.Remove(eventTag - 1);
                    }
                }
            }
            return records.ToArray();
        }

        /// <summary>
        /// DateTime from Device has the number of seconds completed and it will be stored separately in a register.
        /// This method is used to convert it into a DateTime data type.
        /// </summary>
        /// <param name="syncInfo">Timesync information</param>
        /// <param name="dateTimeBlock">DateTime data</param>
        /// <returns>DateTime format</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
            MessageId = "1", Justification = "No need to check dateTimeBlock, Because dateTimeBlock is always has some data.")]
        public static Timestamp GetEventTimestamp(TimesyncInfo syncInfo, ushort[] dateTimeBlock)
        {
            // The year is the low 7 bits, widened by the invariant calendar's two-digit-year rule.
            // Month is bits 8 to 11 and day bits 0 to 4; hour is bits 8 to 12 and minute bits 0 to
            // 5. The last register is milliseconds, so 59500 gives 59 s and 500 ms.
            int year = CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(dateTimeBlock[0] & 0x7F);
            int month = (dateTimeBlock[1] >> 8) & 0x0F;
            int day = dateTimeBlock[1] & 0x1F;
            int hour = (dateTimeBlock[2] >> 8) & 0x1F;
            int minute = dateTimeBlock[2] & 0x3F;
            var second = dateTimeBlock[3] / 1000;
            var millisecond = dateTimeBlock[3] % 1000;

            // Handle seconds overflow
            if (second == 60)
            {
                second = 0;
                minute++;
            }

            // Handle minute overflow
            if (minute == 60)
            {
                minute = 0;
                hour++;
            }

            // Handle hour overflow
            if (hour == 24)
            {
                hour = 0;
                day++;
            }
            return new Timestamp(syncInfo, year, month, day, hour, minute, second, millisecond, null);
        }

        /// <summary>
        /// Event may contains optional values based on event code.
        /// This method will return the primary event cause(recorded value) based on event code.
        /// </summary>
        /// <param name="eventCode">Event code</param>
        /// <param name="eventValue">Primary Event Cause</param>
        /// <returns>Event cause</returns>
        public static string GetEventCauseValue(ushort eventCode, ushort[] eventValue)
        {
            string eventCause = string.Empty;
            switch ((EventCode)eventCode)
            {
                case EventCode.PreventiveInsulationAlarm:
                case EventCode.InsulationAlarm:
                    // The float at value offset 2 is divided by 1000 so the text reads in kohms,
                    // for example 250000 becomes 250. ToString uses the current culture.
                    float insulationResistance = ModbusUtilities.GetFloat(eventValue, 2) / 1000;
                    eventCause = "Resistance reached " + insulationResistance.ToString() + " kohms";
                    break;
                case EventCode.Nominal:
                    eventCause = "Nominal";
                    break;
                case EventCode.InjectionDisabled:
                    eventCause = "Injection Disabled";
                    break;
                case EventCode.OverCapacitance:
                    eventCause = "Over Capacitance";
                    break;
                case EventCode.Overvoltage:
                    eventCause = "Over Voltage";
                    break;
                case EventCode.ProductError:
                    eventCause = "Product Error";
                    break;
                case EventCode.PowerFailureOrPowerCycle:
                    eventCause = "Power failure or power cycle";
                    break;
                case EventCode.PreventiveNominal:
                    eventCause = "Preventive Nominal";
                    break;
                case EventCode.PreventiveInjectionDisabled:
                    eventCause = "Preventive Injection Disabled";
                    break;
                case EventCode.PreventiveOverCapacitance:
                    eventCause = "Preventive Over Capacitance";
                    break;
                case EventCode.PreventiveOvervoltage:
                    eventCause = "Preventive Over Voltage";
                    break;
                case EventCode.PreventiveProductError:
                    eventCause = "Preventive Product Error";
                    break;
                case EventCode.PreventivePowerFailureOrPowerCycle:
                    eventCause = "Preventive Power failure or power cycle";
                    break;
                case EventCode.TransientInsulationAlarm:
                case EventCode.AcknowledgedInsulationAlarm:
                case EventCode.PreventiveTransientInsulationAlarm:
                case EventCode.PreventiveAcknowledgedInsulationAlarm:
                    // ignoring, Because each eventcode will store the events. If we set eventcause for both eventcode, we will have event duplication 
                    eventCause = string.Empty;
                    break;
                default:
                    // Codes outside the listed cases, including 0, give "unknown".
                    return "unknown";
            }
            return eventCause;
        }

        /// <summary>
        /// Event may contains secondery event cause. This method will return the secondary event cause based on event code.
        /// </summary>
        /// <param name="eventCode">Event code</param>
        /// <returns>Event effect</returns>
        public static string GetEventEffectValue(ushort eventCode)
        {
            // Every listed code maps to Active, Transient, Acknowledged or Inactive; any other
            // code gives "unknown".
            string eventEffect = string.Empty;
            switch ((EventCode)eventCode)
            {
                case EventCode.PreventiveInsulationAlarm:
                case EventCode.InsulationAlarm:
                    // insulation resistance reached value of insulation R or RPREV
                    eventEffect = "Active";
                    break;
                case EventCode.TransientInsulationAlarm:
                case EventCode.PreventiveTransientInsulationAlarm:
                    // Fault is transient alteration of line to earth
                    eventEffect = "Transient";
                    break;
                case EventCode.AcknowledgedInsulationAlarm:
                case EventCode.PreventiveAcknowledgedInsulationAlarm:
                    // There is an ongoing alarm but it has been ackonwledged
                    eventEffect = "Acknowledged";
                    break;
                case EventCode.Nominal:
                case EventCode.InjectionDisabled:
                case EventCode.OverCapacitance:
                case EventCode.Overvoltage:
                case EventCode.ProductError:
                case EventCode.PowerFailureOrPowerCycle:
                case EventCode.PreventiveNominal:
                case EventCode.PreventiveInjectionDisabled:
                case EventCode.PreventiveOverCapacitance:
                case EventCode.PreventiveOvervoltage:
                case EventCode.PreventiveProductError:
                case EventCode.PreventivePowerFailureOrPowerCycle:
                    // EventCode and Nominal events refer to a cessation of operation.
                    eventEffect = "Inactive";
                    break;
                default:
                    return "unknown";
            }
            return eventEffect;
        }

        /// <summary>
        /// Stores Position value in the Cookie
        /// </summary>
        /// <param name="value">Position value</param>
        private static void StoreLastPositionToCookie(ushort value)
        {
            // Replaces only bits 32 to 47 with the position and leaves the rest unchanged. For
            // example, position 5 on 0x0000FFFF00000001 gives 0x0000000500000001.
            s_lastKnownRecordCookie = (s_lastKnownRecordCookie & 0xFFFF0000FFFFFFFF) + ((ulong)value << 32);
        }

        /// <summary>
        /// Gets last position from the Cookie
        /// </summary>
        /// <returns>Last Position</returns>
        private static ushort GetLastPositionFromCookie()
        {
            // Reads back the same 16 bits that StoreLastPositionToCookie writes.
            return (ushort)((s_lastKnownRecordCookie >> 32) & 0xFFFF);
        }
    }
}
