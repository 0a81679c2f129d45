// Part of the stand-in for the power source: discovery on UDP 4320 (search, blink, CAN relay,
// alternate IP), the robot search on UDP 60007 and a board-scanner web service, on 127.0.0.1.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace PowerSource
{
    /// <summary>The machine as discovery reports it, and what blink, relay and alternate IP set.</summary>
    public partial class Machine
    {
        public string Mac { get; set; } = "02-00-00-00-00-01";
        public string Ip { get; set; } = "127.0.0.1";
        public string SubnetMask { get; set; } = "255.0.0.0";
        public string Gateway { get; set; } = "0.0.0.0";
        public bool Dhcp { get; set; }
        /// <summary>Product monitor name.</summary>
        public string Name { get; set; } = "";
        /// <summary>The alternate IP; null when the machine takes none.</summary>
        public string AltIp { get; set; }
        public bool Blinking { get; set; }
        public bool CanRelay { get; set; }
        /// <summary>The robot controller that answers robot searches; null for none.</summary>
        public Robot Robot { get; set; }

        public byte[] MacBytes => Convert.FromHexString(Mac.Replace("-", "").Replace(":", ""));
        /// <summary>Model name: object 0's ModuleModelName; part number: its ModuleModelNumber.</summary>
        public string Model => Find(0)?.Find(3)?.Text ?? "";
        public string PartNumber => Find(0)?.Find(2)?.Text ?? "";
    }

    public class Robot
    {
        public string Software { get; set; } = "";
        public string Tool { get; set; } = "";
    }

    public partial class PowerSourceServer
    {
        private Socket discoveryUdp, robotUdp;
        private HttpListener boardScanner;

        /// <summary>The board scanner's base URL, such as http://127.0.0.1:port.</summary>
        public string BoardScannerUrl { get; private set; }

        /// <summary>
        /// Listens on the fixed UDP ports 4320 and 60007 and serves the board scanner on a free port,
        /// all on 127.0.0.1; disposing the result stops them.
        /// </summary>
        public IDisposable StartDiscovery()
        {
            discoveryUdp = Udp(4320, Discovery);
            robotUdp = Udp(60007, RobotSearch);
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            BoardScannerUrl = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            boardScanner = new HttpListener();
            boardScanner.Prefixes.Add(BoardScannerUrl + "/");
            boardScanner.Start();
            new Thread(ServeWeb) { IsBackground = true }.Start();
            return new Stopper(() => { discoveryUdp.Close(); robotUdp.Close(); boardScanner.Close(); });
        }

        private class Stopper : IDisposable
        {
            private readonly Action stop;
            public Stopper(Action stop) { this.stop = stop; }
            public void Dispose() => stop();
        }

        private static Socket Udp(int port, Func<byte[], byte[]> answer)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.Bind(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(() =>
            {
                byte[] buf = new byte[2048];
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        int n = s.ReceiveFrom(buf, ref from);
                        byte[] reply = answer(buf.Take(n).ToArray());
                        if (reply != null) s.SendTo(reply, from);
                    }
                    catch (ObjectDisposedException) { return; }
                    catch (Exception) { if (s.SafeHandle.IsClosed) return; }
                }
            }) { IsBackground = true }.Start();
            return s;
        }

        /// <summary>
        /// Search 0x12345678 [requester MAC] gets the record; blink 0x1234567A, relay 0x1234567B
        /// and alternate IP 0x1234567C [6][machine MAC][value] set what they name.
        /// </summary>
        private byte[] Discovery(byte[] p)
        {
            uint magic = U32(p, 0);
            lock (Sync)
            {
                if (magic == 0x12345678) return SearchReply(p.Skip(4).Take(6).ToArray());
                if (p.Length < 17 || !p.Skip(10).Take(6).SequenceEqual(Machine.MacBytes)) return null;
                if (magic == 0x1234567A) Machine.Blinking = p[16] != 0;
                else if (magic == 0x1234567B) Machine.CanRelay = p[16] != 0;
                else if (magic == 0x1234567C && Machine.AltIp != null && p.Length >= 20)
                    Machine.AltIp = new IPAddress(p.Skip(16).Take(4).ToArray()).ToString();
                return null;
            }
        }

        /// <summary>The reply as MachineFinderRecord reads it; 0x1234567D adds the alternate IP.</summary>
        private byte[] SearchReply(byte[] requester)
        {
            Func<string, byte[]> ip = s => IPAddress.Parse(s).GetAddressBytes();
            var r = new System.Collections.Generic.List<byte>();
            r.AddRange(BE32(Machine.AltIp == null ? 0x12345679u : 0x1234567Du));
            r.AddRange(requester);
            r.AddRange(Machine.MacBytes);
            r.AddRange(new byte[] { (byte)(Machine.Dhcp ? 1 : 0), 0 });
            r.AddRange(ip(Machine.Ip).Concat(ip(Machine.SubnetMask)).Concat(ip(Machine.Gateway)));
            if (Machine.AltIp != null) r.AddRange(ip(Machine.AltIp));
            r.AddRange(new byte[32]); // host, control, config and admin ranges: none set
            int[] classes = Machine.Objects.Select(o => o.ClassId).Distinct().ToArray();
            r.AddRange(BE16(classes.Length));
            foreach (int c in classes) r.AddRange(BE16(c));
            r.AddRange(Ascii(Machine.Model).Concat(Ascii(Machine.Name)));
            return r.ToArray();
        }

        /// <summary>A robot search (CMD:3) gets CMD:4 with the robot's SVER and TOOL lines.</summary>
        private byte[] RobotSearch(byte[] p)
        {
            Robot robot = Machine.Robot;
            if (robot == null || !Encoding.ASCII.GetString(p).Contains("CMD:3")) return null;
            return Encoding.ASCII.GetBytes("FRDM\n\rVER:1\n\rCMD:4\n\rSVER:" + robot.Software + "\n\rTOOL:" + robot.Tool + "\n\r\n\r");
        }

        /// <summary>GET /boards: the machine as the board scanner lists it. GET /: the machine's
        /// page; POST / with name=...: sets its product monitor name.</summary>
        private void ServeWeb()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = boardScanner.GetContext(); } catch (Exception) { return; }
                string text;
                lock (Sync)
                {
                    if (c.Request.HttpMethod == "POST")
                    {
                        string form = new System.IO.StreamReader(c.Request.InputStream).ReadToEnd();
                        string name = form.Split('&').FirstOrDefault(f => f.StartsWith("name="));
                        if (name != null) Machine.Name = WebUtility.UrlDecode(name.Substring(5));
                    }
                    if (c.Request.Url.AbsolutePath == "/boards")
                        text = JsonSerializer.Serialize(new[] { new {
                            ip = Machine.Ip, last_heard = 0, mac = Machine.Mac.Replace('-', ':').ToLower(),
                            name = Machine.Name + "\0\0", model = Machine.Model + "," + Machine.PartNumber + "\0\0",
                            subnet_mask = Machine.SubnetMask, gateway_ip = Machine.Gateway } });
                    else
                        text = "<html><body><h1>" + WebUtility.HtmlEncode(Machine.Model) + "</h1><p>" + WebUtility.HtmlEncode(Machine.Name) + "</p></body></html>";
                }
                byte[] body = Encoding.UTF8.GetBytes(text);
                try { c.Response.OutputStream.Write(body, 0, body.Length); c.Response.Close(); } catch (Exception) { }
            }
        }
    }
}
