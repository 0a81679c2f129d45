// Part of the stand-in for the power source: the event log of each object (ReadEventLog 38).
using System;
using System.Collections.Generic;
using System.Linq;

namespace PowerSource
{
    /// <summary>One event log entry: event code, timestamp (seconds) and four data bytes as hex.</summary>
    public class EventRecord
    {
        public int Code { get; set; }
        public uint TimeStamp { get; set; }
        public string Data { get; set; } = "00000000";
    }

    public partial class MachineObject
    {
        /// <summary>The event log, oldest entry first.</summary>
        public List<EventRecord> EventLog { get; set; } = new List<EventRecord>();
    }

    public partial class PowerSourceServer
    {
        private void RegisterLogs()
        {
            GeneralActions[38] = req => // ReadEventLog: [0][0][clear]; 10 bytes an entry, as many as fit a reply
            {
                if (req.Payload.Length > 2 && req.Payload[2] == 1) { req.Object.EventLog.Clear(); return null; }
                return req.Object.EventLog.Take(25)
                    .SelectMany(e => BE16(e.Code).Concat(BE32(e.TimeStamp)).Concat(Convert.FromHexString(e.Data))).ToArray();
            };
        }
    }
}
