// Part of the stand-in for the power source: the event log of each object (ReadEventLog 38), and
// the erasing of flash by FileOpen (so that opening the fatal-log region clears the fatal log).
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
            // FileOpen (registered by the firmware part, which comes first by name) erases the opened range, as flash does.
            Func<Request, byte[]> fileOpen = GeneralActions[24];
            GeneralActions[24] = req => // FileOpen: [0][1][flags][0][address u32][size u32][password u32]
            {
                byte[] r = fileOpen(req);
                req.Object.WriteMemory(U32(req.Payload, 4), Enumerable.Repeat((byte)0xFF, (int)U32(req.Payload, 8)).ToArray());
                return r;
            };
        }
    }
}
