/*
 * Parses and builds the fixed-layout UDP records used to find machines on the local network and to
 * send them commands. The byte constructor reads a reply into public fields: two MACs, a DHCP
 * flag, addressing, an optional alternate IP chosen by the leading magic value, four low/high
 * address ranges, a list of object classes and two names. GetAssignment writes those fields back
 * into a 62-byte packet with its own header. Blink and CANRelay each send an 18-byte request
 * naming this record's machine MAC, by multicast on a wireless adapter or by broadcast otherwise.
 * No socket is kept between calls; each send opens, binds and closes its own.
 */
namespace GARSAREX
{
#pragma warning disable IDE1006 // Naming Styles
	#region Imports

	using System;
	using System.Text;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	
	#endregion

	#region MachineFinderRecord

	public class MachineFinderRecord
	{
		/// <summary>
		/// Leading value of a parsed reply; only the byte constructor sets it, and it decides
		/// whether an alternate IP follows the gateway.
		/// </summary>
		public uint magic;
		public byte[] compMAC;
		public byte[] machineMAC;
		public string modelName = string.Empty;
		public string prodMonName = string.Empty;
		public bool dhcp;
		public bool supportsAltIP;
		public System.Net.IPAddress ip;
		public System.Net.IPAddress subnetMask;
		public System.Net.IPAddress gateway;
		public System.Net.IPAddress altIp;
		public System.Net.IPAddress hostLow;
		public System.Net.IPAddress hostHigh;
		public System.Net.IPAddress controlLow;
		public System.Net.IPAddress controlHigh;
		public System.Net.IPAddress configLow;
		public System.Net.IPAddress configHigh;
		public System.Net.IPAddress adminLow;
		public System.Net.IPAddress adminHigh;
		public ushort[] objectClasses;
		public int interfaceIndex;

		/// <summary>
		/// Group and port for the wireless path of Blink and CANRelay; the broadcast path reuses
		/// the same port with Functions.BroadcastAddress.
		/// </summary>
		private System.Net.IPAddress multicastIPAddress = System.Net.IPAddress.Parse("226.1.1.1");
		private int multicastPort = 4320;

		public MachineFinderRecord()
		{
			this.compMAC = new byte[6];
			this.machineMAC = new byte[6];
			this.objectClasses = new ushort[0];
			this.ip = new System.Net.IPAddress(0L);
			this.subnetMask = new System.Net.IPAddress(0L);
			this.gateway = new System.Net.IPAddress(0L);
			this.altIp = new System.Net.IPAddress(0L);
			this.hostLow = new System.Net.IPAddress(0L);
			this.hostHigh = new System.Net.IPAddress(0L);
			this.controlLow = new System.Net.IPAddress(0L);
			this.controlHigh = new System.Net.IPAddress(0L);
			this.configLow = new System.Net.IPAddress(0L);
			this.configHigh = new System.Net.IPAddress(0L);
			this.adminLow = new System.Net.IPAddress(0L);
			this.adminHigh = new System.Net.IPAddress(0L);
		}

		/// <summary>
		/// Reads fields at fixed offsets with a running index; nothing here catches, so a buffer
		/// too short for the fixed part throws from BitConverter or Array.Copy. Without the
		/// alternate IP, hostLow starts at 30 and the class count at 62; with it, each later field
		/// moves 4 bytes, so the count sits at 66.
		/// </summary>
		public MachineFinderRecord(byte[] bytes) : this()
		{
			int index = 0;

			this.magic = Functions.conv_endian(BitConverter.ToUInt32(bytes, index));

			index = 4;

			this.compMAC = new byte[6];
			Array.Copy(bytes, index, this.compMAC, 0, 6);
			index += 6;

			this.machineMAC = new byte[6];
			Array.Copy(bytes, index, this.machineMAC, 0, 6);
			index += 6;

			this.dhcp = (bytes[index] != 0);
			// Only the first of the two bytes is read; any nonzero value means DHCP, and the
			// second byte is skipped.
			index += 2;

			byte[] ipBytes = new byte[4];

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.ip = new System.Net.IPAddress(ipBytes);
			index += 4;

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.subnetMask = new System.Net.IPAddress(ipBytes);
			index += 4;

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.gateway = new System.Net.IPAddress(ipBytes);
			index += 4;

			if (this.magic == 305419901)
			{
				Array.Copy(bytes, index, ipBytes, 0, 4);
				this.altIp = new System.Net.IPAddress(ipBytes);
				index += 4;
				this.supportsAltIP = true;
			}

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.hostLow = new System.Net.IPAddress(ipBytes);
			index += 4;

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.hostHigh = new System.Net.IPAddress(ipBytes);
			index += 4;

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.controlLow = new System.Net.IPAddress(ipBytes);
			index += 4;

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.controlHigh = new System.Net.IPAddress(ipBytes);
			index += 4;

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.configLow = new System.Net.IPAddress(ipBytes);
			index += 4;

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.configHigh = new System.Net.IPAddress(ipBytes);
			index += 4;

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.adminLow = new System.Net.IPAddress(ipBytes);
			index += 4;

			Array.Copy(bytes, index, ipBytes, 0, 4);
			this.adminHigh = new System.Net.IPAddress(ipBytes);
			index += 4;

			// Count of two-byte entries; it is not checked against the bytes left, so the array is
			// sized from it alone and entries past the buffer end stay 0.
			int objClassLen = Functions.conv_endian(BitConverter.ToUInt16(bytes, index));
			index += 2;

			this.objectClasses = new ushort[objClassLen];
			for (int i = 0; i < objClassLen; i++)
			{
				// An entry that ends exactly at the end of the buffer is still read.
				if ((index + 2) <= bytes.Length)
				{
					this.objectClasses[i] = Functions.conv_endian(BitConverter.ToUInt16(bytes, index));
				}
				// The index advances even for an entry that was not read, so a count larger than
				// the data pushes index past the end and both names stay empty.
				index += 2;
			}

			// The two names are zero-terminated ASCII strings; an empty one is just its
			// terminator.
			int pos = index;
			// The name is read only if bytes remain. If no zero byte is found, pos stays at index
			// and the name comes out empty.
			if (index < bytes.Length)
			{
				for (int j = index; j < bytes.Length; j++)
				{
					if (bytes[j] == 0)
					{
						pos = j;
						break;
					}
				}

				this.modelName = Encoding.ASCII.GetString(bytes, index, (pos - index));
				// Skips the name plus its terminator; ASCII decoding gives one character per byte,
				// so Length matches the bytes consumed. For example, a name starting at 64 with
				// its zero at 70 gives six characters and a new index of 71.
				index += (this.modelName.Length + 1);
				pos = index;
			}

			if (index < bytes.Length)
			{
				for (int i = index; i < bytes.Length; i++)
				{
					if (bytes[i] == 0)
					{
						pos = i;
						break;
					}
				}

				// As with the model name, a missing terminator leaves pos at index and yields an
				// empty product name; any bytes after the terminator are ignored.
				this.prodMonName = Encoding.ASCII.GetString(bytes, index, (pos - index));
			}
		}

		/// <summary>
		/// Builds a 62-byte packet: the 4-byte header, both MACs, the DHCP byte and a zero byte,
		/// then eleven 4-byte addresses from offset 18 through 61. altIp is never written, so the
		/// offsets match a parsed reply without the alternate IP, but the header constant differs
		/// from the reply's.
		/// </summary>
		public byte[] GetAssignment()
		{
			byte[] packet = new byte[62];

			int i = 0;

			// header
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(2271560481u)), 0, packet, i, 4);

			i = 4;
			Array.Copy(this.compMAC, 0, packet, i, 6);
			i += 6;

			// next 6 bytes: mac of machine
			Array.Copy(this.machineMAC, 0, packet, i, 6);
			i += 6;

			// next one or two bytes: dhcp or static // 16-17
			packet[i++] = (byte)(this.dhcp ? 1 : 0);
			packet[i++] = 0;

			if (this.hostHigh.ToString().Equals("0.0.0.0"))
			{
				this.hostHigh = new System.Net.IPAddress(4294967295);
			}
			
			if (this.controlHigh.ToString().Equals("0.0.0.0"))
			{
				this.controlHigh = new System.Net.IPAddress(4294967295);
			}
			
			if (this.adminHigh.ToString().Equals("0.0.0.0"))
			{
				this.adminHigh = new System.Net.IPAddress(4294967295);
			}

			if (this.configHigh.ToString().Equals("0.0.0.0"))
			{
				this.configHigh = new System.Net.IPAddress(4294967295);
			}

			Array.Copy(this.ip.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			Array.Copy(this.subnetMask.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			Array.Copy(this.gateway.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			Array.Copy(this.hostLow.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			Array.Copy(this.hostHigh.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			Array.Copy(this.controlLow.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			Array.Copy(this.controlHigh.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			Array.Copy(this.configLow.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			Array.Copy(this.configHigh.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			Array.Copy(this.adminLow.GetAddressBytes(), 0, packet, i, 4);
			i += 4;

			// This last write ends at offset 61, filling the buffer exactly.
			Array.Copy(this.adminHigh.GetAddressBytes(), 0, packet, i, 4);

			return packet;
		}

		/// <summary>
		/// Sends one request carrying the adapter MAC, this record's machine MAC and the on flag,
		/// and reads nothing back. Every failure, including finding no free port, ends the call
		/// silently with the socket closed.
		/// </summary>
		public void Blink(bool on)
		{
			Socket socket = null;

			try
			{
				// The adapter's interface type chooses multicast or broadcast, and its IP and MAC
				// fill the packet.
				NetworkAdapter adapter = Functions.GetActiveNetworkAdapter();

				socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

				if (adapter.interfaceType == NetworkInterfaceType.Wireless80211)
				{
					int ttl = 1;
					IPAddress localAddress = IPAddress.Any;
					localAddress = IPAddress.Parse(adapter.adapterIP);
					
					// A TTL of 1 keeps the multicast datagram from being forwarded past the first
					// router.
					socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ttl);
					
					IPEndPoint point = new IPEndPoint(this.multicastIPAddress, this.multicastPort);
					MulticastOption option = new MulticastOption(this.multicastIPAddress, localAddress);
					
					byte[] addressBytes = localAddress.GetAddressBytes();
					
					socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, addressBytes);
					
					socket.ReceiveTimeout = 500;

					IPEndPoint localEndPoint;

					// Tries ports 1234 through 1284, 51 in all; a bind failure moves to the next
					// port, and after 1284 the method returns, leaving the finally block to close
					// the socket.
					int port = 1234;

					while (true)
					{
						try
						{
							localEndPoint = new IPEndPoint(IPAddress.Parse(adapter.adapterIP), port);
							socket.Bind(localEndPoint);
							break;
						}
						catch
						{
							port++;

							if (port > 1284)
							{
								return;
							}
							else
							{
								continue;
							}
						}
					}

					// The socket joins the group on the adapter's own address, once bound (joining on an
					// unbound socket fails on Windows), and also sends through it, so the request
					// leaves through the active adapter.
					socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, option);

					// 18-byte request: header at 0, adapter MAC at 4, machine MAC at 10, the on
					// flag at 16 and a zero at 17.
					byte[] data = new byte[18];

					Array.Copy(BitConverter.GetBytes(Functions.conv_endian(305419898u)), 0, data, 0, 4);

					for (int i = 0; i < 6; i++)
					{
						// Each MAC byte is parsed as hex from two characters at offsets 0, 3, 6
						// and so on of the string, so this relies on MacToString giving pairs
						// split by one separator. The string is rebuilt on every pass.
						data[i + 4] = Convert.ToByte(Functions.MacToString(adapter.adapterMAC).Substring(i * 3, 2), 16);
					}

					Array.Copy(this.machineMAC, 0, data, 10, 6);
					data[16] = (byte)(on ? 1 : 0);
					data[17] = 0;
					
					socket.SendTo(data, 0, data.Length, SocketFlags.None, point);
				}
				else
				{
					// Broadcast path: binds to any local address and sends to
					// Functions.BroadcastAddress on the same port as the multicast path.
					socket.ReceiveTimeout = 1000;
					
					socket.EnableBroadcast = true;

					IPEndPoint localEndPoint;

					int port = 1234;

					while (true)
					{
						try
						{
							localEndPoint = new IPEndPoint(IPAddress.Any, port);
							socket.Bind(localEndPoint);
							break;
						}
						catch
						{
							port++;

							if (port > 1284)
							{
								return;
							}
							else
							{
								continue;
							}
						}
					}

					byte[] data = new byte[18];

					Array.Copy(BitConverter.GetBytes(Functions.conv_endian(305419898u)), 0, data, 0, 4);

					for (int i = 0; i < 6; i++)
					{
						data[i + 4] = Convert.ToByte(Functions.MacToString(adapter.adapterMAC).Substring(i * 3, 2), 16);
					}

					Array.Copy(this.machineMAC, 0, data, 10, 6);
					data[16] = (byte)(on ? 1 : 0);
					data[17] = 0;
					
					socket.SendTo(data, new IPEndPoint(Functions.BroadcastAddress, this.multicastPort));
				}
			}
			catch
			{
				// All errors are swallowed, so the caller cannot tell whether the request went
				// out.
				return;
			}
			finally
			{
				if (socket != null)
				{
					try
					{
						// EnableBroadcast is false on the multicast path, or when a failure came
						// before it was set, so membership is dropped only then.
						if (socket.EnableBroadcast == false)
						{
							IPAddress localAddress = IPAddress.Any;
							if (socket.LocalEndPoint != null)
							{
								// Leaves the group on the address the socket was bound to, the
								// same one it joined on; an unbound socket keeps IPAddress.Any.
								localAddress = ((socket.LocalEndPoint as IPEndPoint)?.Address);
							}

							MulticastOption option = new MulticastOption(this.multicastIPAddress, localAddress);
							
							try
							{
								// A failed leave, as of a group never joined, is swallowed, so the error
								// does not escape the finally block in place of the call's own outcome.
								socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, option);
							}
							catch
							{

							}
						}
					}
					finally
					{
						try
						{
							// Only TCP sockets are shut down; Shutdown throws on a connectionless
							// socket.
							if (socket.ProtocolType == ProtocolType.Tcp)
								socket.Shutdown(SocketShutdown.Both);
						}
						finally
						{
							// Close runs even if the membership step above throws, which releases
							// the bound port.
							socket.Close();
						}
					}
				}
			}
		}

		/// <summary>
		/// Follows the same flow as Blink and sends the same 18-byte layout; only the header
		/// constant differs between the two requests.
		/// </summary>
		public void CANRelay(bool on)
		{
			Socket socket = null;

			try
			{
				NetworkAdapter adapter = Functions.GetActiveNetworkAdapter();

				socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

				if (adapter.interfaceType == NetworkInterfaceType.Wireless80211)
				{
					int ttl = 1;
					IPAddress localAddress = IPAddress.Any;
					localAddress = IPAddress.Parse(adapter.adapterIP);

					socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ttl);
					
					IPEndPoint point = new IPEndPoint(this.multicastIPAddress, this.multicastPort);
					MulticastOption option = new MulticastOption(this.multicastIPAddress, localAddress);

					byte[] addressBytes = localAddress.GetAddressBytes();
					
					socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, addressBytes);
					
					socket.ReceiveTimeout = 500;

					IPEndPoint localEndPoint;

					int port = 1234;

					while (true)
					{
						try
						{
							localEndPoint = new IPEndPoint(IPAddress.Parse(adapter.adapterIP), port);
							socket.Bind(localEndPoint);
							break;
						}
						catch
						{
							port++;

							if (port > 1284)
							{
								return;
							}
							else
							{
								continue;
							}
						}
					}

					// Joined only once bound: joining on an unbound socket fails on Windows.
					socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, option);

					byte[] data = new byte[18];

					// This header constant is what sets the request apart from Blink's.
					Array.Copy(BitConverter.GetBytes(Functions.conv_endian(305419899u)), 0, data, 0, 4);
					
					for (int i = 0; i < 6; i++)
					{
						data[i + 4] = Convert.ToByte(Functions.MacToString(adapter.adapterMAC).Substring(i * 3, 2), 16);
					}
					
					Array.Copy(this.machineMAC, 0, data, 10, 6);
					data[16] = (byte)(on ? 1 : 0);
					data[17] = 0;
					
					socket.SendTo(data, 0, data.Length, SocketFlags.None, point);
				}
				else
				{
					socket.ReceiveTimeout = 1000;
					socket.EnableBroadcast = true;

					IPEndPoint localEndPoint;

					int port = 1234;

					while (true)
					{
						try
						{
							localEndPoint = new IPEndPoint(IPAddress.Any, port);
							socket.Bind(localEndPoint);
							break;
						}
						catch
						{
							port++;

							if (port > 1284)
							{
								return;
							}
							else
							{
								continue;
							}
						}
					}

					byte[] data = new byte[18];

					Array.Copy(BitConverter.GetBytes(Functions.conv_endian(305419899u)), 0, data, 0, 4);
					
					for (int i = 0; i < 6; i++)
					{
						data[i + 4] = Convert.ToByte(Functions.MacToString(adapter.adapterMAC).Substring(i * 3, 2), 16);
					}
					
					Array.Copy(this.machineMAC, 0, data, 10, 6);
					data[16] = (byte)(on ? 1 : 0);
					data[17] = 0;
					
					// The broadcast send goes to Functions.BroadcastAddress on port 4320 from a
					// socket bound to any address.
					socket.SendTo(data, new IPEndPoint(Functions.BroadcastAddress, this.multicastPort));
				}
			}
			catch
			{
				return;
			}
			finally
			{
				if (socket != null)
				{
					try
					{
						// As in Blink, only the multicast path drops its membership before
						// closing.
						if (socket.EnableBroadcast == false)
						{
							IPAddress localAddress = IPAddress.Any;
							if (socket.LocalEndPoint != null)
							{
								localAddress = ((socket.LocalEndPoint as IPEndPoint).Address);
							}

							MulticastOption option = new MulticastOption(this.multicastIPAddress, localAddress);
							
							try
							{
								socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, option);
							}
							catch 
							{ 

							}
						}
					}
					finally
					{
						try
						{
							if (socket.ProtocolType == ProtocolType.Tcp)
								socket.Shutdown(SocketShutdown.Both);
						}
						finally
						{
							// The socket is closed on every exit, including an early return from
							// the port loop.
							socket.Close();
						}
					}
				}
			}
		}
    }
    #endregion
}
