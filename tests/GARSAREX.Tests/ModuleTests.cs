using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GARSAREX.ArcLink;
using GARSAREX.GARSAREXObjects;
using PowerSource;
using Xunit;
using General = GARSAREX.ArcLink.Attributes.General;
using Module = GARSAREX.ArcLink.Attributes.Module;

namespace GARSAREX.Tests
{
    /// <summary>Object cache, module manager, keep-alive, auto-reconnect and statistics.</summary>
    public class ModuleTests
    {
        /// <summary>
        /// Two modules whose bus is available: the sequencer (object 0) and the weld controller
        /// (object 1), whose board also carries the wire drive (object 2, embedded object 1).
        /// </summary>
        internal static Machine Modules()
        {
            // The machine comes from machine.json, and Take(2) picks the first two objects in list
            // order, objects 0 and 1.
            Machine m = StandIn.DefaultMachine();
            foreach (MachineObject o in m.Objects.Take(2))
            {
                // ChecksTheBusAndTheConnection later sets this value to 0 on object 1 to make
                // CheckAllBusAvailable fail.
                o.Attributes.Add(new MachineAttribute { Id = (int)General.BusAvailable, Name = "BusAvailable", Type = 0, Class = 4, Value = 1, High = 1 });
                // The board ID is 0x100 plus the object number, giving 0x100 and 0x101 as
                // ModuleManagerListsObjectsAndModules expects.
                o.Attributes.Add(new MachineAttribute { Id = (int)Module.BoardID, Name = "BoardID", Type = 11, Class = 4, Value = 0x100 + o.Number, ReadOnly = true });
                // The serials come out as "B0" and "B1"; WrittenCacheableAttributeReadsBackNew
                // overwrites object 1's serial.
                o.Attributes.Add(new MachineAttribute { Id = (int)Module.BoardSerialNumber, Name = "BoardSerialNumber", Type = 14, Class = 4, Text = "B" + o.Number });
            }
            // Object 2 becomes embedded object 1, so the manager reports EmbeddedObjectId 1 for it
            // and builds no module of its own from it.
            m.Objects[2].EmbeddedObject = 1;
            // Sharing object 1's silicon serial (0x1002) puts objects 1 and 2 under one module and
            // makes GetLEALSSNObjects(0x1002) return both.
            m.Objects[2].SiliconSerial = m.Objects[1].SiliconSerial;
            return m;
        }

        /// <summary>
        /// Reads object 1's model name without forcing, so while the cache is on the answer may
        /// come from the cache instead of the device; the tests use it as their cache probe.
        /// </summary>
        internal static string ModelName(GARSAREX_Connection cnx) => cnx.ReadStringAttribute(1, General.ModuleModelName);

        /// <summary>
        /// Polls every 100 ms until done() holds or ms milliseconds pass, then evaluates done()
        /// once more, so a condition met right at the deadline still counts; a timeout returns
        /// false.
        /// </summary>
        private static bool WaitFor(Func<bool> done, int ms = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms) Thread.Sleep(100);
            return done();
        }

        /// <summary>
        /// Passed to SetConnectionModuleType so that GetGARSAREXModuleList builds this type; the
        /// four-int constructor is the one the base class offers.
        /// </summary>
        public class BoardModule : GARSAREXModule
        {
            public BoardModule(int baseId, int vendorId, int ssn, int dips) : base(baseId, vendorId, ssn, dips) { }
        }

        [Fact]
        public void CacheAnswersCacheableAttributesUntilReset()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                MachineAttribute name = standIn.Machine.Find(1).Find((int)General.ModuleModelName);
                cnx.TurnOnGARSAREXCache(true, false);
                // The first read fills the cache with the value from machine.json.
                Assert.Equal("Stand-in Weld Controller", ModelName(cnx));
                name.Text = "A";
                // The device now holds "A", but the cached value still answers.
                Assert.Equal("Stand-in Weld Controller", ModelName(cnx));
                // The third argument forces a read from the device.
                Assert.Equal("A", cnx.ReadStringAttribute(1, General.ModuleModelName, true));
                name.Text = "B";
                Assert.Equal("A", ModelName(cnx)); // the forced read refreshed the cache
                // Resetting the object list drops the cached values, so the next read fetches "B".
                cnx.GARSAREXResetObjectList();
                Assert.Equal("B", ModelName(cnx));
                name.Text = "C";
                // Destroying the object list also drops the cache, so "C" is read from the device.
                cnx.GARSAREXDestroyObjectList();
                Assert.Equal("C", ModelName(cnx));
                // The cache is turned on again and filled with "C" before the device changes to
                // "D".
                cnx.TurnOnGARSAREXCache(true, false);
                ModelName(cnx);
                name.Text = "D";
                // With the cache off, reads go to the device even though the cache held "C".
                cnx.TurnOnGARSAREXCache(false);
                Assert.Equal("D", ModelName(cnx));

                // Names, types and classes are kept apart, until ClearAttributeCache.
                Assert.Equal("Workpoint", cnx.ReadAttributeName(1, 517));
                standIn.Machine.Find(1).Find(517).Name = "Arc Voltage";
                // The name read just before is cached, so the device's new name stays hidden until
                // ClearAttributeCache.
                Assert.Equal("Workpoint", cnx.ReadAttributeName(1, 517));
                cnx.ClearAttributeCache();
                Assert.Equal("Arc Voltage", cnx.ReadAttributeName(1, 517));
            }
        }

        [Fact]
        public void RemappedWeldControllerCachesItsOwnAttributes()
        {
            Machine m = StandIn.DefaultMachine();
            m.Find(1).ClassId = 0x4001; // weld controller with the remote I/O mapping bit
            MachineAttribute name = new MachineAttribute { Id = (int)Attributes.WeldController.WeldSetName, Name = "WeldSetName", Type = 14, Class = 4, Text = "Steel" };
            m.Find(1).Attributes.Add(name);
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                cnx.TurnOnGARSAREXCache(true, false);
                // The first read caches WeldSetName even though the class id carries the extra
                // bit.
                Assert.Equal("Steel", cnx.ReadStringAttribute(1, Attributes.WeldController.WeldSetName));
                name.Text = "Alu";
                // The old value still answers, which shows the remapped object is cached like a
                // plain weld controller.
                Assert.Equal("Steel", cnx.ReadStringAttribute(1, Attributes.WeldController.WeldSetName));
            }
        }

        [Fact]
        public void WrittenCacheableAttributeReadsBackNew()
        {
            using (StandIn standIn = new StandIn(Modules()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                cnx.TurnOnGARSAREXCache(true, false);
                Assert.Equal("B1", cnx.ReadStringAttribute(1, Module.BoardSerialNumber));
                // Writing through the connection makes the cache return the new value; the read
                // does not force the device.
                cnx.WriteStringAttribute(1, Module.BoardSerialNumber, "B9");
                Assert.Equal("B9", cnx.ReadStringAttribute(1, Module.BoardSerialNumber));
            }
        }

        [Fact]
        public void ModuleManagerListsObjectsAndModules()
        {
            using (StandIn standIn = new StandIn(Modules()))
            {
                GARSAREXModuleManager manager = standIn.Tcp().ModuleManager;
                // Objects 0, 1 and 2 come from Modules(); object 2 is the embedded wire drive.
                Assert.Equal(new[] { 0, 1, 2 }, manager.GetGARSAREXObjectIds());
                List<GARSAREXObject> objects = manager.GetGARSAREXObjectList();
                Assert.Equal(new[] { ObjectClass.WeldSeq, ObjectClass.WeldCont, ObjectClass.WireDrive }, objects.Select(o => o.ClassEnum));
                Assert.Equal(new[] { 0, 0, 1 }, objects.Select(o => o.EmbeddedObjectId));
                // Only objects 1 and 2 carry silicon serial 0x1002.
                Assert.Equal(new[] { 1, 2 }, manager.GetLEALSSNObjects(0x1002).Select(o => o.ObjectId));

                // From here on the manager creates BoardModule instances for its module list.
                manager.SetConnectionModuleType(typeof(BoardModule));
                List<GARSAREXModule> modules = manager.GetGARSAREXModuleList();
                Assert.All(modules, m => Assert.IsType<BoardModule>(m));
                // There are two modules, not three, because object 2 is embedded on module 1's
                // board.
                Assert.Equal(new[] { 0, 1 }, modules.Select(m => m.ModuleId));
                Assert.Equal(new[] { 0x1001, 0x1002 }, modules.Select(m => m.SiliconSerialNum));
                // The model numbers and the name on the next line come from machine.json.
                Assert.Equal(new[] { "K3000-1", "K3000-2" }, modules.Select(m => m.ModuleModelNumber));
                Assert.Equal("Stand-in Weld Controller", modules[1].ModuleModelName);
                Assert.Equal(new uint[] { 0x100, 0x101 }, modules.Select(m => m.BoardID));
                Assert.Equal(new[] { "B0", "B1" }, modules.Select(m => m.BoardSerialNumber));
            }
        }

        [Fact]
        public void ModuleListsItsEmbeddedObjects()
        {
            using (StandIn standIn = new StandIn(Modules()))
            {
                List<GARSAREXModule> modules = standIn.Tcp().ModuleManager.GetGARSAREXModuleList();
                Assert.Equal(new[] { 0 }, modules[0].EmbeddedObjects.Select(o => o.ObjectId));
                // Module 1 owns its own object 1 and the embedded object 2.
                Assert.Equal(new[] { 1, 2 }, modules[1].EmbeddedObjects.Select(o => o.ObjectId));
            }
        }

        [Fact]
        public void ChecksTheBusAndTheConnection()
        {
            using (StandIn standIn = new StandIn(Modules()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                GARSAREXModuleManager manager = cnx.ModuleManager;
                // Both bus checks pass while every module reports BusAvailable = 1.
                Assert.True(manager.CheckIfBusAvailable());
                Assert.True(manager.CheckAllBusAvailable());
                standIn.Machine.Find(1).Find((int)General.BusAvailable).Value = 0;
                // One module reporting 0 is enough to make CheckAllBusAvailable false.
                Assert.False(manager.CheckAllBusAvailable());
                // A lost connection is reset by the check itself.
                standIn.Server.DropConnections();
                Assert.True(manager.CheckSystemConnected());
                // The first Connect counted as reconnect 1, and the reset made inside
                // CheckSystemConnected counts as 2.
                Assert.Equal(2, cnx.NumberReconnects);
            }
        }

        [Fact]
        public void KeepAliveAndAutoReconnectConnectAgainAfterADrop()
        {
            GARSAREX_TcpConnection cnx;
            using (StandIn standIn = new StandIn())
            {
                // Built directly instead of through StandIn.Tcp() so that the keep-alive and
                // auto-reconnect threads are enabled.
                cnx = new GARSAREX_TcpConnection("127.0.0.1", standIn.Server.Port, keepAlive: true, autoReconnect: true);
                cnx.Connect();
                // The initial Connect already counts as one reconnect.
                Assert.Equal(1, cnx.NumberReconnects);
                cnx.PauseKeepAlive = cnx.PauseAutoReconnect = true;
                standIn.Server.DropConnections();
                Thread.Sleep(2500);
                // While both threads are paused, 2.5 s after the drop pass with no reconnect.
                Assert.Equal(1, cnx.NumberReconnects);
                cnx.PauseKeepAlive = cnx.PauseAutoReconnect = false;
                // Once the threads resume, they reconnect within WaitFor's 10 s.
                Assert.True(WaitFor(() => cnx.NumberReconnects == 2));
                Assert.True(cnx.Connected);
                // A normal read works over the new connection.
                Assert.Equal("K3000-1", cnx.ReadStringAttribute(0, General.ModuleModelNumber));
                cnx.AutoReconnectAttempts = 1;
            }
            cnx.Disconnect(); // the threads stop: reconnecting fails with the stand-in gone
        }

        [Fact]
        public void AutoReconnectGivesUpAfterItsAttemptsAndResetConnectionConnects()
        {
            GARSAREX_TcpConnection cnx;
            using (StandIn standIn = new StandIn())
            {
                cnx = new GARSAREX_TcpConnection("127.0.0.1", standIn.Server.Port, autoReconnect: true);
                cnx.AutoReconnectAttempts = 2;
                cnx.Connect();
                // Auto-reconnect becomes enabled only after Connect returns, so the test polls for
                // it.
                Assert.True(WaitFor(() => cnx.AutoReconnectIsEnabled));
                standIn.Machine.Ports.Clear(); // the device offers no port: connecting fails
                standIn.Server.DropConnections();
                Assert.True(WaitFor(() => !cnx.AutoReconnectIsEnabled));
                Assert.False(cnx.Connected);
                // Failed attempts are not counted, so the count stays at the first connect's 1.
                Assert.Equal(1, cnx.NumberReconnects);

                standIn.Machine.Ports.Add("EN1");
                // With the port offered again, ResetConnection reconnects right away, without the
                // reconnect thread, and the count becomes 2.
                cnx.ResetConnection();
                Assert.True(cnx.Connected);
                Assert.Equal(2, cnx.NumberReconnects);
            }
            cnx.Disconnect();
        }

        [Fact]
        public void StatisticsCountResponsesRetriesAndReconnects()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Before statistics are enabled, GetStatistics returns this fixed text for any
                // list.
                Assert.Equal("Statistics not enabled", cnx.GetStatistics(GARSAREX_Connection.ResponseListType.Read));
                cnx.EnableStatistics = true;
                cnx.DataPointsToAverage = 10;
                cnx.SetCANObjects(new List<bool> { false, true, false });
                cnx.ReadShortAttribute(0, General.VendorID);
                cnx.ReadShortAttribute(1, 513);
                // No write has been sent, so this is the text of an empty list; the test compares
                // other lists against it.
                string none = cnx.GetStatistics(GARSAREX_Connection.ResponseListType.Write);
                Assert.StartsWith("Avg= ", none);
                Assert.NotEqual(none, cnx.GetStatistics(GARSAREX_Connection.ResponseListType.Read));
                Assert.NotEqual(none, cnx.GetStatistics(GARSAREX_Connection.ResponseListType.CANRead));
                // The Action list stays empty because no action was sent.
                Assert.Equal(none, cnx.GetStatistics(GARSAREX_Connection.ResponseListType.Action));

                // A request the device refuses for want of a port is retried after a reset.
                cnx.ReleasePort();
                // The read still returns 5 after one retry and one reconnect (count 1 to 2).
                Assert.Equal(5, cnx.ReadShortAttribute(1, 513));
                Assert.Equal(1, cnx.TotalNumberRetries);
                Assert.Equal(2, cnx.NumberReconnects);
                // A plain clear empties the response lists and the retry count, but keeps the
                // reconnect count until it is called with true.
                cnx.ClearStatistics();
                Assert.Equal(0, cnx.TotalNumberRetries);
                Assert.Equal(none, cnx.GetStatistics(GARSAREX_Connection.ResponseListType.CANRead));
                Assert.Equal(2, cnx.NumberReconnects);
                cnx.ClearStatistics(true);
                Assert.Equal(0, cnx.NumberReconnects);

                // With auto-clear on, the read on the next line is wiped by the reset that follows
                // it.
                cnx.AutoClearStatsOnReconnect = true;
                cnx.ReadShortAttribute(1, 513);
                cnx.ResetConnection();
                Assert.Equal(none, cnx.GetStatistics(GARSAREX_Connection.ResponseListType.CANRead));
                Assert.Equal(1, cnx.NumberReconnects);
            }
        }
    }

    /// <summary>Session monitoring: a monitor pass takes 10 s, so these classes run apart.</summary>
    public class SessionMonitorTests
    {
        [Fact]
        public async Task SessionIdChangeRebuildsTheCache()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                Assert.True(cnx.IsSessionIdSupported());
                // RunContinuationsAsynchronously keeps the test's continuation from running inside
                // the handler on the monitor thread.
                TaskCompletionSource<int> changed = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                cnx.SessionIDChanged += (s, id) => changed.TrySetResult(id);
                // The one-argument form also starts session monitoring, which
                // StopSessionMonitoring in the next class ends.
                cnx.TurnOnGARSAREXCache(true);
                // Fills the cache with the old name before the device changes.
                Assert.Equal("Stand-in Weld Controller", ModuleTests.ModelName(cnx));
                standIn.Machine.Find(1).Find((int)General.ModuleModelName).Text = "Renamed";
                standIn.Machine.SessionId = 7;
                // Waits up to 20 s, which is two monitor passes, and fails if the event has not
                // come by then.
                Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(20000)));
                Assert.Equal(7, await changed.Task);
                // The new name shows without a forced read, so the cache was rebuilt after the id
                // change.
                Assert.Equal("Renamed", ModuleTests.ModelName(cnx));
                cnx.Disconnect();
            }
        }
    }

    public class SessionMonitorStopTests
    {
        [Fact]
        public async Task StopSessionMonitoringEndsTheMonitor()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                cnx.TurnOnGARSAREXCache(true);
                int changes = 0;
                cnx.SessionIDChanged += (s, id) => changes++;
                cnx.StopSessionMonitoring();
                standIn.Machine.SessionId = 7;
                // 12 s outlasts one 10 s monitor pass, so a running monitor would have seen id 7.
                await Task.Delay(12000);
                Assert.Equal(0, changes);
            }
        }
    }

    public class CacheOffTests
    {
        [Fact]
        public async Task CacheTurnedOffStaysOffAcrossAMonitorPass()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                cnx.TurnOnGARSAREXCache(true);
                int changes = 0;
                cnx.SessionIDChanged += (s, id) => changes++;
                cnx.TurnOnGARSAREXCache(false);
                // This outlasts one monitor pass; no change event arrives while the cache is off.
                await Task.Delay(12000);
                Assert.Equal(0, changes);
                ModuleTests.ModelName(cnx);
                standIn.Machine.Find(1).Find((int)General.ModuleModelName).Text = "Renamed";
                // Because nothing was cached, the read sees the rename at once.
                Assert.Equal("Renamed", ModuleTests.ModelName(cnx));
            }
        }
    }
}
