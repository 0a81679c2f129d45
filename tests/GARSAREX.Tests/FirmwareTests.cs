using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GARSAREX.ArcLink;
using PowerSource;
using Xunit;

namespace GARSAREX.Tests
{
    public class FirmwareTests
    {
        /// <summary>The default machine with Reset and Bootstrap on each object and a flash directory on 0 and 1.</summary>
        private static Machine FirmwareMachine()
        {
            Machine m = StandIn.DefaultMachine();
            m.RestartPause = 50;
            foreach (MachineObject o in m.Objects)
            {
                o.Attributes.Add(new MachineAttribute { Id = 22, Name = "Reset", Type = 0, Class = 2, High = 1 });
                o.Attributes.Add(new MachineAttribute { Id = 24, Name = "Bootstrap", Type = 0, Class = 2, High = 1 });
            }
            m.Find(0).FlashDirectory = new List<FlashSection>
            {
                new FlashSection { Type = (int)FirmwareFileType.WeldSet, Address = 0x200000, Size = 0x1000, Name = "WeldSet" },
                new FlashSection { Type = (int)FirmwareFileType.WeldSetUser, Address = 0x210000, Size = 0x800, Name = "WeldSetUser" },
            };
            m.Find(1).FlashDirectory = Enumerable.Range(0, 11).Select(i => new FlashSection
                { Type = (int)FirmwareFileType.Param, Address = 0x8000u + (uint)i * 0x100, Size = 0x100, Name = "Param" + i }).ToList();
            m.Find(1).FlashDirectory.Add(new FlashSection { Type = (int)FirmwareFileType.Main, Address = 0x20000, Size = 0x4000, Name = "Main" });
            return m;
        }

        private static string TempFile(string extension, byte[] contents)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            File.WriteAllBytes(path, contents);
            return path;
        }

        private static byte[] Bytes(int count, int seed) => Enumerable.Range(0, count).Select(i => (byte)(i * 13 + seed)).ToArray();

        [Fact]
        public void SendsBinaryAndHexFilesIntoMemory()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                byte[] image = Bytes(601, 1);
                string bin = TempFile(".bin", image);
                // Hex records: upper address 0x0003, then 4 bytes at 0x0010 (0x30010).
                string hex = TempFile(".hex", System.Text.Encoding.ASCII.GetBytes(":020000040003F7\r\n:04001000DEADBEEFB4\r\n:00000001FF\r\n"));
                try
                {
                    List<double> progress = new List<double>();
                    cnx.OnSendFileProgress += p => { progress.Add(p); return true; };
                    cnx.SendFile(1, bin, 0x10000u, false);
                    Assert.Equal(image, cnx.ReadMemory(1, 0x10000, 601));
                    Assert.Equal(100, progress.Last());
                    cnx.SendFile(1, hex, 0x30000u, false);
                    Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, cnx.ReadMemory(1, 0x30010, 4));
                    Assert.True(cnx.SendFileWithToken(CancellationToken.None, 2, bin, 0x5000, -1, false));
                    Assert.Equal(image, cnx.ReadMemory(2, 0x5000, 601));
                }
                finally { File.Delete(bin); File.Delete(hex); }
            }
        }

        [Fact]
        public void ReadsTheFirmwareDirectory()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                GARSAREX_Connection.FirmwareFlashFileDirectory dir = new GARSAREX_Connection.FirmwareFlashFileDirectory();
                dir.Init(cnx, 1);
                Assert.Equal(12, dir.NumberOfRecords);
                Assert.Equal("Param10", dir.FileList[10].Name);
                Assert.True(dir.FirmwareFileTypeExists(FirmwareFileType.Main));
                Assert.Equal(11, cnx.GetFirmwareFileInstances(1, FirmwareFileType.Param).Count);
                uint address = 0, size = 0;
                cnx.GetFirmwareAddress(1, FirmwareFileType.Main, ref address, ref size);
                Assert.Equal((0x20000u, 0x4000u), (address, size));
                cnx.GetFirmwareAddress(1, FirmwareFileType.Param, 3, ref address, ref size);
                Assert.Equal((0x8300u, 0x100u), (address, size));
            }
        }
    }
}
