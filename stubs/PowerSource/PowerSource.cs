// Stand-in for the welding power source: answers the library's TCP and UDP messages on
// 127.0.0.1 from the machine in its data file, and stores what is written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace PowerSource
{
    /// <summary>An ArcLink error the device answers with (the library's ErrorCode number).</summary>
    public class DeviceError : Exception
    {
        public readonly int Code;
        public DeviceError(int code) : base("ArcLink error " + code) { Code = code; }
    }

    /// <summary>One decoded ArcLink request, and the client it came from.</summary>
    public class Request
    {
        public MachineObject Object;
        public int Id;
        public int State;
        public int Property;
        public int Service;
        public byte[] Payload;
        public Client Client;
    }

    /// <summary>A connected peer: a TCP socket, or a UDP sender.</summary>
    public class Client
    {
        public Socket Socket;
        public EndPoint UdpPeer;
        /// <summary>Set by AcquirePortByName: ArcLink requests need an acquired port.</summary>
        public bool Acquired;
        public IPEndPoint Remote => (IPEndPoint)(UdpPeer ?? Socket.RemoteEndPoint);

        public void Send(byte[] data)
        {
            lock (this)
            {
                if (UdpPeer != null) Socket.SendTo(data, UdpPeer);
                else Socket.Send(data);
            }
        }
    }

    public partial class PowerSourceServer : IDisposable
    {
        public const int AttributeNotFound = 1, AttributeReadOnly = 2, ActionNotFound = 21;
        public const int NoPortCaptured = 19000, PortDoesNotExist = 19005, FunctionNotImplemented = 19100;

        public readonly Machine Machine;
        public int Port { get; private set; }
        public readonly object Sync = new object();

        /// <summary>Actions every object answers, by action number.</summary>
        public readonly Dictionary<int, Func<Request, byte[]>> GeneralActions = new Dictionary<int, Func<Request, byte[]>>();
        /// <summary>Actions of one object class, by (class id, action number).</summary>
        public readonly Dictionary<(int, int), Func<Request, byte[]>> ClassActions = new Dictionary<(int, int), Func<Request, byte[]>>();
        /// <summary>Called after an attribute is written (the effect of a write, such as a reset).</summary>
        public readonly Dictionary<int, Action<Request, MachineAttribute>> WriteEffects = new Dictionary<int, Action<Request, MachineAttribute>>();
        /// <summary>Further server commands, by command number: (payload, client) -> reply data.</summary>
        public readonly Dictionary<int, Func<byte[], Client, byte[]>> ServerCommands = new Dictionary<int, Func<byte[], Client, byte[]>>();
        /// <summary>Further ArcLink services (such as BlockRead 5), by service number.</summary>
        public readonly Dictionary<int, Func<Request, byte[]>> Services = new Dictionary<int, Func<Request, byte[]>>();

        private TcpListener listener;
        private Socket udp;
        private readonly List<Socket> clients = new List<Socket>();
        private readonly Dictionary<EndPoint, Client> udpClients = new Dictionary<EndPoint, Client>();
        private volatile bool stopped;

        public PowerSourceServer(Machine machine)
        {
            Machine = machine;
            // Each part of the stand-in registers its actions in a Register... method.
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.Name.StartsWith("Register")).OrderBy(m => m.Name))
                m.Invoke(this, null);
        }

        /// <summary>Serves TCP and UDP on 127.0.0.1:port; port 0 takes a free port.</summary>
        public PowerSourceServer Start(int port = 0) => Start(IPAddress.Loopback, port);

        /// <summary>Serves TCP and UDP on the given address (the Ethernet weld data stream needs one that is not loopback).</summary>
        public PowerSourceServer Start(IPAddress address, int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                listener = new TcpListener(address, port);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                try
                {
                    udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    udp.Bind(new IPEndPoint(address, Port));
                    break;
                }
                catch (SocketException) when (port == 0 && attempt < 20)
                {
                    udp.Close();
                    listener.Stop();
                }
            }
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            new Thread(UdpLoop) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            stopped = true;
            listener?.Stop();
            udp?.Close();
            DropConnections();
        }

        /// <summary>Closes every open TCP connection, as a device that restarts does.</summary>
        public void DropConnections()
        {
            lock (clients)
            {
                foreach (Socket s in clients) { try { s.Close(); } catch { } }
                clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                Socket s;
                try { s = listener.AcceptSocket(); } catch { return; }
                lock (clients) clients.Add(s);
                new Thread(() => TcpLoop(s)) { IsBackground = true }.Start();
            }
        }

        private static bool ReadFull(Socket s, byte[] buf, int offset, int count)
        {
            while (count > 0)
            {
                int n = s.Receive(buf, offset, count, SocketFlags.None);
                if (n == 0) return false;
                offset += n; count -= n;
            }
            return true;
        }

        private void TcpLoop(Socket s)
        {
            Client client = new Client { Socket = s };
            try
            {
                byte[] header = new byte[10];
                while (ReadFull(s, header, 0, 10))
                {
                    int length = header[8] << 8 | header[9];
                    byte[] msg = new byte[10 + length];
                    Array.Copy(header, msg, 10);
                    if (!ReadFull(s, msg, 10, length)) break;
                    byte[] reply = Handle(msg, client);
                    if (reply != null) client.Send(reply);
                }
            }
            catch (Exception) { }
            lock (clients) clients.Remove(s);
            try { s.Close(); } catch { }
        }

        private void UdpLoop()
        {
            byte[] buf = new byte[65536];
            while (!stopped)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = udp.ReceiveFrom(buf, ref from); }
                catch (SocketException) { if (stopped) return; continue; }
                catch (ObjectDisposedException) { return; }
                byte[] msg = new byte[n];
                Array.Copy(buf, msg, n);
                try
                {
                    if (!udpClients.TryGetValue(from, out Client client))
                        udpClients[from] = client = new Client { Socket = udp, UdpPeer = from };
                    byte[] reply = Handle(msg, client);
                    if (reply != null) udp.SendTo(reply, from);
                }
                catch (Exception) { }
            }
        }

        /// <summary>Answers one message: a server command or an ArcLink request.</summary>
        public byte[] Handle(byte[] msg, Client client)
        {
            ushort flags = (ushort)(msg[0] << 8 | msg[1]);
            ushort seq = (ushort)(msg[2] << 8 | msg[3]);
            lock (Sync)
            {
                if ((flags & 0x0002) == 0)
                {
                    int command = msg[10] << 8 | msg[11];
                    byte[] payload = msg.Skip(12).ToArray();
                    try { return Frame(0x0001, seq, 0, ServerCommand(command, payload, client)); }
                    catch (ServerFault e) { return Frame(0x8001, seq, e.Code, new byte[0]); }
                }
                if (!client.Acquired) return Frame(0x8001, seq, NoPortCaptured, new byte[0]);
                Request req = new Request
                {
                    Id = msg[18] << 8 | msg[19],
                    State = msg[20],
                    Property = msg[21],
                    Service = msg[24],
                    Payload = msg.Skip(28).ToArray(),
                    Client = client,
                };
                int obj = msg[23];
                try
                {
                    req.Object = Machine.Find(obj) ?? throw new DeviceError(8 /* ObjectNotFound */);
                    byte[] data = ArcLink(req) ?? new byte[0];
                    byte[] body = new byte[6 + data.Length];
                    body[0] = 1; body[3] = (byte)obj; body[4] = (byte)data.Length;
                    Array.Copy(data, 0, body, 6, data.Length);
                    return Frame(0x0003, seq, 0, body);
                }
                catch (DeviceError e)
                {
                    return Frame(0xA003, seq, (uint)e.Code, new byte[] { 1, 0, 0, (byte)obj, 0, 0 });
                }
            }
        }

        public static byte[] Frame(ushort flags, ushort seq, uint error, byte[] data)
        {
            byte[] r = new byte[10 + data.Length];
            r[0] = (byte)(flags >> 8); r[1] = (byte)flags;
            r[2] = (byte)(seq >> 8); r[3] = (byte)seq;
            r[4] = (byte)(error >> 24); r[5] = (byte)(error >> 16); r[6] = (byte)(error >> 8); r[7] = (byte)error;
            r[8] = (byte)(data.Length >> 8); r[9] = (byte)data.Length;
            Array.Copy(data, 0, r, 10, data.Length);
            return r;
        }

        public class ServerFault : Exception
        {
            public readonly uint Code;
            public ServerFault(uint code) { Code = code; }
        }

        private byte[] ServerCommand(int command, byte[] payload, Client client)
        {
            switch (command)
            {
                case 0: // ListPorts
                    byte[] list = new byte[2 + 16 * Machine.Ports.Count];
                    list[1] = (byte)Machine.Ports.Count;
                    for (int i = 0; i < Machine.Ports.Count; i++)
                        Encoding.ASCII.GetBytes(Machine.Ports[i]).CopyTo(list, 2 + i * 16 + 8);
                    return list;
                case 1: // AcquirePortByName
                    string name = Encoding.ASCII.GetString(payload, 1, payload.Length - 1).TrimEnd('\0');
                    if (!Machine.Ports.Contains(name)) throw new ServerFault(PortDoesNotExist);
                    client.Acquired = true;
                    return new byte[0];
                case 10: // ReleasePort
                    client.Acquired = false;
                    return new byte[0];
                case 18: // SetWatchdogTimeout
                    return new byte[0];
                case 12: // GetSessionID, little-endian
                    return BitConverter.GetBytes(Machine.SessionId);
                default:
                    if (ServerCommands.TryGetValue(command, out var other)) return other(payload, client);
                    throw new ServerFault(FunctionNotImplemented);
            }
        }

        private byte[] ArcLink(Request req)
        {
            switch (req.Service)
            {
                case 0: return Read(req);
                case 1: Write(req); return null;
                case 4:
                    if (ClassActions.TryGetValue((req.Object.ClassId, req.Id), out var classAction)) return classAction(req);
                    if (req.Id < 512 && GeneralActions.TryGetValue(req.Id, out var action)) return action(req);
                    throw new DeviceError(ActionNotFound);
                default:
                    if (Services.TryGetValue(req.Service, out var service)) return service(req);
                    throw new DeviceError(24 /* ServiceNotSupported */);
            }
        }

        /// <summary>The attribute, with the object's identity attributes made from its fields.</summary>
        public MachineAttribute Attribute(MachineObject o, int id)
        {
            MachineAttribute a = o.Find(id);
            if (a != null) return a;
            switch (id)
            {
                case 0: return new MachineAttribute { Id = 0, Name = "VendorID", Type = 11, Class = 4, Value = o.VendorId, ReadOnly = true };
                case 4: return new MachineAttribute { Id = 4, Name = "ClassID", Type = 11, Class = 4, Value = o.ClassId, ReadOnly = true };
                case 16: return new MachineAttribute { Id = 16, Name = "SiliconSerialNum", Type = 11, Class = 4, Value = o.SiliconSerial, ReadOnly = true };
                case 17: return new MachineAttribute { Id = 17, Name = "NumEmbeddedObjects", Type = 10, Class = 4, Value = Machine.Objects.Count, ReadOnly = true };
                case 18: return new MachineAttribute { Id = 18, Name = "EmbeddedObjNum", Type = 10, Class = 4, Value = o.EmbeddedObject, ReadOnly = true };
            }
            throw new DeviceError(AttributeNotFound);
        }

        public static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s + "\0");

        private byte[] Read(Request req)
        {
            MachineAttribute a = Attribute(req.Object, req.Id);
            switch (req.Property)
            {
                case 0: return a.Type == 14 ? Encoding.Latin1.GetBytes(a.Text + "\0") : a.Encode(a.StateValue(req.State)); // strings byte for byte
                case 1: return new[] { (byte)a.Class };
                case 2: return new[] { (byte)a.EE };
                case 3: return new[] { (byte)a.Type };
                case 4: return new[] { (byte)a.Units };
                case 5: return a.Encode(a.High);
                case 6: return a.Encode(a.Low);
                case 7: return new[] { (byte)a.Decimals };
                case 8: return Ascii(a.Name);
                default: throw new DeviceError(14 /* PropertyInvalid */);
            }
        }

        private void Write(Request req)
        {
            MachineAttribute a = Attribute(req.Object, req.Id);
            if (!req.Object.Attributes.Contains(a)) throw new DeviceError(AttributeReadOnly);
            switch (req.Property)
            {
                case 0:
                    if (a.ReadOnly) throw new DeviceError(AttributeReadOnly);
                    if (a.Type == 14) a.Text = Encoding.Latin1.GetString(req.Payload).Split('\0')[0];
                    else if (req.State != 0) a.States[req.State.ToString()] = a.Decode(req.Payload, 0);
                    else a.Value = a.Decode(req.Payload, 0);
                    break;
                case 5: a.High = a.Decode(req.Payload, 0); break;
                case 6: a.Low = a.Decode(req.Payload, 0); break;
                default: throw new DeviceError(13 /* PropertyReadOnly */);
            }
            if (WriteEffects.TryGetValue(req.Id, out var effect)) effect(req, a);
        }

        public static ushort U16(byte[] b, int i) => (ushort)(b[i] << 8 | b[i + 1]);
        public static uint U32(byte[] b, int i) => (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
        public static byte[] BE16(int v) => new[] { (byte)(v >> 8), (byte)v };
        public static byte[] BE32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        /// <summary>The core actions: object and attribute search, enumerations, noop, memory.</summary>
        private void RegisterCore()
        {
            GeneralActions[19] = req => null; // Noop
            GeneralActions[10] = req => // ConfigSearch: [flags][0][class u16][0][0][max][start]
            {
                bool care = (req.Payload[0] & 0x04) != 0;
                int cls = U16(req.Payload, 2);
                return Machine.Objects.Where(o => o.Number >= req.Payload[7] && (!care || o.ClassId == cls))
                    .OrderBy(o => o.Number).Take(req.Payload[6]).Select(o => (byte)o.Number).ToArray();
            };
            GeneralActions[8] = req => // AttributeSearch: [start u16][flags][class][type][EE][max]
            {
                byte[] p = req.Payload;
                int start = U16(p, 0), max = Math.Min((int)p[6], 127);
                return req.Object.Attributes.Where(a => a.Id >= start
                        && ((p[2] & 4) == 0 || a.Class == p[3]) && ((p[2] & 2) == 0 || a.Type == p[4]) && ((p[2] & 1) == 0 || a.EE == p[5]))
                    .OrderBy(a => a.Id).Take(max).SelectMany(a => BE16(a.Id)).ToArray();
            };
            GeneralActions[22] = req => // ReadEnumString: [alid u16][index]
            {
                MachineAttribute a = Attribute(req.Object, U16(req.Payload, 0));
                int index = req.Payload[2];
                if (index >= a.Enums.Count) throw new DeviceError(AttributeLimitError);
                return Ascii(a.Enums[index]);
            };
            GeneralActions[27] = req => // ReadMemory: [count u16][address u32][password u32]
            {
                int count = Math.Min((int)U16(req.Payload, 0), 252);
                return BE16(count).Concat(req.Object.ReadMemory(U32(req.Payload, 2), count)).ToArray();
            };
            GeneralActions[28] = req => // WriteMemory: [records u16][width u16][address u32][value]
            {
                int width = U16(req.Payload, 2);
                req.Object.WriteMemory(U32(req.Payload, 4), req.Payload.Skip(8).Take(width).ToArray());
                return null;
            };
        }

        public const int AttributeLimitError = 3;
    }
}
