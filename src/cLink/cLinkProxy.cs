using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace GARSAREX.cLink
{
	#region cLinkProxy class
	/// <summary>
	/// Communicates with cLink devices through the CLink action of an ArcLink object.
	/// Each request starts with the proxy command, the cLink device number, the payload length and a type byte,
	/// followed by the payload (e.g. the 16-bit cLink attribute address).
	/// </summary>
	public static class cLinkProxy
	{
		// Proxy commands used in cLink communications with ArcLink
		public enum cLinkProxyCommand : int
		{
			GetDeviceInfo = 0,
			ReadAttribute = 1,
			WriteAttribute = 2,
			FileOpen = 3,
			FileData = 4,
			FileClose = 5
		};
	
		/// <summary>
		/// Any failure yields an empty or partial list instead of an exception. Each entry is 30
		/// bytes, starting after a 4-byte reply header whose second byte is the device count.
		/// </summary>
		public static List<cLinkDevice> GetDevices(GARSAREX_Connection cnx, int obj)
		{
			List<cLinkDevice> devices = new List<cLinkDevice>();
			try{
				byte []rqData = new byte[4] { (byte)cLinkProxyCommand.GetDeviceInfo, 0, 0, 0xff };
				rqData = cnx.Action(obj, GARSAREX.ArcLink.Actions.General.CLink, rqData);
				// A count larger than the reply holds throws inside the loop, and the catch
				// returns the devices parsed so far.
				int numDevices = rqData[1];
				int offset = 4;
				for(int i =0; i < numDevices; i++){
					cLinkDevice dev = new cLinkDevice(rqData, offset);
					devices.Add(dev);
					offset += 30;
				}
			}
			catch{ }
			return devices;
		}
	
	
		#region Attribute Read/Write
		/// <summary>
		/// Request layout: command, cLink device, payload length 2, type 0x02, then the big-endian
		/// attribute id. The value is read from reply bytes 4-5.
		/// </summary>
		public static ushort ReadAttribute(GARSAREX_Connection cnx, int alObj, byte clObj, object attrID)
		{
			byte []rqData = new byte[6];
			rqData[0] = (byte)cLinkProxyCommand.ReadAttribute;
			rqData[1] = clObj;
			rqData[2] = 2;
			rqData[3] = 0x02;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian( Convert.ToUInt16(attrID))), 0, rqData, 4, 2);
			rqData = cnx.Action(alObj, GARSAREX.ArcLink.Actions.General.CLink, rqData);
			if(rqData.Length < 6)
				throw new ArcLinkError(GARSAREX.ArcLink.ErrorCode.ResponseSizeInvalid, alObj, GARSAREX.ArcLink.Service.Read, GARSAREX.ArcLink.Property.Value, Convert.ToUInt16(attrID));
			return Functions.conv_endian( BitConverter.ToUInt16(rqData, 4));
		}

		/// <summary>
		/// Payload length is 4: the attribute id followed by the value, both byte-swapped.
		/// </summary>
		public static void WriteAttribute(GARSAREX_Connection cnx, int alObj, byte clObj, object attrID, ushort attrValue)
		{
			byte []rqData = new byte[8];
			rqData[0] = (byte)cLinkProxyCommand.WriteAttribute;
			rqData[1] = clObj;
			rqData[2] = 4;
			rqData[3] = 0x02;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Convert.ToUInt16(attrID))), 0, rqData, 4, 2);
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(attrValue)), 0, rqData, 6, 2);
			
			rqData = cnx.Action(alObj, GARSAREX.ArcLink.Actions.General.CLink, rqData);
			if(rqData.Length < 4)
				throw new ArcLinkError(GARSAREX.ArcLink.ErrorCode.ResponseSizeInvalid, alObj, GARSAREX.ArcLink.Service.Write, GARSAREX.ArcLink.Property.Value, Convert.ToUInt16(attrID));
		}
		#endregion

		#region Download Support
		
		/// <summary>
		/// Payload is 6 bytes: a 4-byte memory address followed by a 2-byte size, so files are
		/// limited to 65535 bytes.
		/// </summary>
		private static void DownloadOpen(GARSAREX_Connection cnx, int alObj, byte clObj, uint memoryAddress, ushort fileSize)
		{
			byte []rqData = new byte[10];
			rqData[0] = (byte)cLinkProxyCommand.FileOpen;
			rqData[1] = clObj;
			rqData[2] = 0x06;
			rqData[3] = 0x02;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(memoryAddress)), 0, rqData, 4, 4);
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(fileSize)), 0, rqData, 8, 2);

			cnx.Action(alObj, GARSAREX.ArcLink.Actions.General.CLink, rqData);
		}

		/// <summary>
		/// The length byte holds count, so count must stay at or below 255; SendFile sends 64-byte
		/// chunks.
		/// </summary>
		private static void DownloadData(GARSAREX_Connection cnx, int alObj, byte clObj, byte[] inBytes, int offset, int count)
		{
			byte []rqData = new byte[4 + count];
			rqData[0] = (byte)cLinkProxyCommand.FileData;
			rqData[1] = clObj;
			rqData[2] = (byte)count;
			rqData[3] = 0x02;
			Array.Copy(inBytes, offset, rqData, 4, count);
			cnx.Action(alObj, GARSAREX.ArcLink.Actions.General.CLink, rqData);
		}
		
		private static void DownloadClose(GARSAREX_Connection cnx, int alObj, byte clObj)
		{
			byte []rqData = new byte[10];
			rqData[0] = (byte)cLinkProxyCommand.FileClose;
			rqData[1] = clObj;
			rqData[2] = 0x00;
			rqData[3] = 0x00;
			cnx.Action(alObj, GARSAREX.ArcLink.Actions.General.CLink, rqData);
		}
		
		/// <summary>
		/// clObj is updated by reference because the device number can change after a reset; the
		/// device is found again by its serial number. If the device is not listed, serialNum stays
		/// 0.
		/// </summary>
		private static void ModuleBootstrap(GARSAREX_Connection cnx, int alObj, ref byte clObj, bool bootstrap)
		{
			// First find the SerialNumber of the module so we can find the 
			//	current module object id since it might change
			List<cLinkDevice> devs = GetDevices(cnx, alObj);
			uint serialNum = 0;
			for(int i = 0; i < devs.Count; i++)
				if(devs[i].deviceNumber == clObj)
				{
					serialNum = devs[i].serialNum;
					break;
				}
			
			// Bootstrap to reset the cLink device, but only write the attribute if the current value !=
			//	the new value
			if((ReadAttribute(cnx, alObj, clObj, cLinkAttributes.General.Bootstrap) != 0) == bootstrap)
				return;
				
			try{
				WriteAttribute(cnx, alObj, clObj, cLinkAttributes.General.Bootstrap, (ushort)(bootstrap ? 1 : 0));
			}catch{}		// Bootstrapping normally times out
			
			// Waits 3.1 s, then polls once per second up to 10 times. It returns quietly even if
			// the device never reappears.
			Thread.Sleep(3100);
			int retries = 10;
			while(retries-- > 0)
			{
				Thread.Sleep(1000);
				try{
					devs = GetDevices(cnx, alObj);
					int newClObj = -1;	
					for(int i = 0; i < devs.Count; i++)
						if(devs[i].serialNum == serialNum)
						{
							newClObj = i;
							break;
						}
					if(newClObj != -1)
					{
						clObj = devs[newClObj].deviceNumber;

						// Retry bootstrap if the value is wrong (bus might be reset,etc.)
						if ((ReadAttribute(cnx, alObj, clObj, cLinkAttributes.General.Bootstrap) != 0) != bootstrap)
						{
							try{
								WriteAttribute(cnx, alObj, clObj, cLinkAttributes.General.Bootstrap, (ushort)(bootstrap ? 1 : 0));
							}catch{}		// Bootstrapping normally times out
							Thread.Sleep(3100);
							continue;
						}
						return;
					}
				}catch{}
			}
		}
		
		/// <summary>
		/// SendFile for normal operations
		/// </summary>
		/// <param name="cnx"></param>
		/// <param name="alObj"></param>
		/// <param name="clObj"></param>
		/// <param name="fileName"></param>
		/// <param name="address"></param>
		/// <param name="progressCallback">Called periodically during the transfer to inform of the progress. 
		/// Parameter is a percentage double 0-100. Method should return true to continue, false to bail out</param>
		public static void SendFile(GARSAREX_Connection cnx, int alObj, byte clObj, string fileName, uint address, GARSAREX_Connection.SendFileProgressHandler progressCallback)
		{
			FileStream stream = null;
			try
			{
				stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				SendFile(cnx, alObj, clObj, stream, address, -1, progressCallback);
			}
			finally
			{
				if(stream != null)
					stream.Close();
			}
		}

		/// <summary>
		/// SendFile for normal operations
		/// </summary>
		/// <param name="cnx"></param>
		/// <param name="alObj"></param>
		/// <param name="clObj"></param>
		/// <param name="stream"></param>
		/// <param name="address"></param>
		/// <param name="progressCallback">Called periodically during the transfer to inform of the progress. 
		/// Parameter is a percentage double 0-100. Method should return true to continue, false to bail out</param>
		public static void SendFile(GARSAREX_Connection cnx, int alObj, byte clObj, Stream stream, uint address, int overrideSize, GARSAREX_Connection.SendFileProgressHandler progressCallback)
		{
			// Order matters: enter boot mode, close any open transfer, open, send data, close,
			// then leave boot mode. clObj may change during the bootstrap.
			ModuleBootstrap(cnx, alObj, ref clObj, true);
			// Closes any transfer left open by an earlier run; a failure here is ignored.
			try{ DownloadClose(cnx, alObj, clObj); }catch {}

			ushort length;
			// The size is cast to ushort, so streams of 65536 bytes or more wrap silently. For
			// example, 70000 bytes becomes 4464.
			if(overrideSize == -1)
				length = (ushort)stream.Length;
			else
				length = (ushort)overrideSize;
			DownloadOpen(cnx, alObj, clObj, address, length);
			int count = 0;
			
			// Data is sent only when no size override is given. With an override, only the open
			// and close steps reach the device.
			if(overrideSize == -1)
			{
				while(stream.Position < stream.Length){
					int remaining = (int)(stream.Length - stream.Position);
					byte []chunk = new byte[(remaining > 64 ? 64 : remaining)];
					stream.Read(chunk, 0, chunk.Length);
					DownloadData(cnx, alObj, clObj, chunk, 0, chunk.Length);
					
					// Update progress... Only once every 8 cycles
					if((count++ % 8) == 0 && progressCallback != null)
					{
						if(!progressCallback(((double)stream.Position / (double)stream.Length) * 100.0))
							throw new ServerException(ServerError.UserCancelled);
					}
				}
			}
			
			DownloadClose(cnx, alObj, clObj);
			ModuleBootstrap(cnx, alObj, ref clObj, false);
		}
		#endregion
	}
	#endregion
	
	#region cLinkDirect
	public static class cLinkDirect
	{
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);
	
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        private static extern Boolean FreeLibrary(IntPtr hModule);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

		// These are meant for communicating with the module using object 0
		//	add 512 to the attribute id to address the module
		public static ushort ReadAttribute(GARSAREX_Connection cnx, object attrID)
		{
			ushort v = Convert.ToUInt16(attrID);
			return cnx.ReadShortAttribute(0, v + 0x200);
		}

		public static void WriteAttribute(GARSAREX_Connection cnx, object attrID, ushort value)
		{
			ushort v = Convert.ToUInt16(attrID);
			cnx.WriteShortAttribute(0, v + 0x200, value);
		}
		
		public static string ReadAttributeName(object attrID, int deviceType)
		{
			string name = "";
			// General attribute ids go up to 12
			ushort id = Convert.ToUInt16(attrID);
			// Ids above 12 are named by device type: 0 uses sbLinkSwitchboard, 2 uses Switchboard,
			// and any other type returns an empty string.
			if(12 >= id)
				name = ((cLinkAttributes.General)id).ToString();
			else if((int)cLinkDeviceType.sbLinkSwitchboard == deviceType)
				name = ((cLinkAttributes.sbLinkSwitchboard)id).ToString();
			else if((int)cLinkDeviceType.Switchboard == deviceType)
				name = ((cLinkAttributes.Switchboard)id).ToString();
			return name;
		}
		#region Action Interface
		public static byte[] Action(GARSAREX_Connection cnx, object actionID, byte[] rqData)
		{
			return cnx.Action(0, actionID, rqData);
		}
		#endregion
		
		#region Special Commands
		// Values derived from weld mode .eds and .fgen files (start address)
		public const uint Mode0Location_v1 = 0x9400;
		public const uint Mode0FGenLocation_v1 = 0xBc00;
		public const uint Mode0Location_v2 = 0x9800;
		// CF starts at 9400
		// FGen starts at BC00

        #region function pointer delegates

        internal delegate int WeldDev_ImportAndExportWeldMode(string fileName, string exportNameCF, string exportNameFGen, System.Text.StringBuilder errorStr, System.Text.StringBuilder warningStr);
        internal delegate void WeldDev_FreeStuff();
        #endregion
		
		/// <summary>
		/// Request is a 4-byte swapped address plus a count clamped to 1..8. For example, 0 becomes
		/// 1 and 20 becomes 8.
		/// </summary>
		public static byte[] ReadMemory(GARSAREX_Connection cnx, uint address, int numBytes)
		{
			byte []rqData = new byte[5];
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(address)), rqData, 4);
			if(numBytes < 1)
				numBytes = 1;
			if(numBytes > 8)
				numBytes = 8;
			rqData[4] = (byte)numBytes;
			return Action(cnx, cLinkAction.General.ReadMemory, rqData);
		}
		
		public static void WriteMemory(GARSAREX_Connection cnx, uint address, ushort value)
		{
			byte []rqData = new byte[6];
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(address)), rqData, 4);
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(value)), 0, rqData, 4, 2);
			Action(cnx, cLinkAction.General.WriteMemory, rqData);
		}
		
		public static void GetCodeAddress(GARSAREX_Connection cnx, cLinkFileType fileType, out uint address, out uint length)
		{
			byte []rqData = new byte[1];
			rqData[0] = (byte)fileType;
			// The reply values are read without byte swapping, unlike the other replies in this
			// class.
			byte []result = Action(cnx, cLinkAction.General.GetCodeAddress, rqData);
			address = BitConverter.ToUInt32(result, 0);
			length = BitConverter.ToUInt32(result, 4);
		}
		
		public static void SendFile(GARSAREX_Connection cnx, string fileName, uint address)
		{
			try{
				WriteAttribute(cnx, cLinkAttributes.General.Bootstrap, 1);
			}catch{}
			// Waits one second after each bootstrap write so the module can switch mode; write
			// errors are ignored.
			Thread.Sleep(1000);
			cnx.SendFile(0, fileName, address, false);
			try{
				WriteAttribute(cnx, cLinkAttributes.General.Bootstrap, 0);
			}catch{}
			Thread.Sleep(1000);
		}
		
		/// <summary>
		/// Only the first 1023 bytes are checked. Without "xml" the version is 1; otherwise it is
		/// the quoted value that follows the "weldmode version" token. Parse errors also return 1.
		/// </summary>
		public static int GetWeldModeVersion(string fileName)
		{
			using(FileStream f = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				try{
					byte []data = new byte[1024];
					f.Read(data, 0, 1024);
					data[1023]=0;
					string s = System.Text.Encoding.ASCII.GetString(data);
					if(!s.Contains("xml"))
						return 1;
					
					string []xmlNodes = s.Split('"');
					for(int i = 0; i < xmlNodes.Length; i++)
						if(xmlNodes[i].Contains("weldmode version")){
							return Convert.ToInt32(xmlNodes[i+1]);
						}
				}catch{ }
			}
			return 1;
		}
		
		/// <summary>
		/// Files must exist on disk...
		/// </summary>
		/// <param name="cnx"></param>
		/// <param name="fileName"></param>
		public static void SendMode0(GARSAREX_Connection cnx, string fileName)
		{
			// The DLL and export names use version % 1000. For example, 2001 gives a suffix of 1.
			int version = GetWeldModeVersion(fileName);
			
			string cfName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string fgenName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			try{
				StringBuilder error = new StringBuilder();
				error.EnsureCapacity(4096);
				StringBuilder warnings = new StringBuilder();
				warnings.EnsureCapacity(4096);
				
				// Call into functions in the WeldDev DLL
				// Load the DLL and get function pointers.
				int ret = -1;
                string el_dir = "";
                try { el_dir = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName); } catch {}
				IntPtr hLib = LoadLibrary(el_dir + "\\WeldDevDll_g6568_v" + (version % 1000) + ".dll");
				if(hLib != IntPtr.Zero)
				{
                    IntPtr importFuncPtr = GetProcAddress(hLib, "ImportAndExportWeldModeV" + (version % 1000));
                    IntPtr freeFuncPtr = GetProcAddress(hLib, "FreeVCLStuff");
					if(importFuncPtr != IntPtr.Zero)
					{
						try {
			                WeldDev_ImportAndExportWeldMode importAndExport = (WeldDev_ImportAndExportWeldMode) System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(importFuncPtr, typeof(WeldDev_ImportAndExportWeldMode));
							ret =  importAndExport(fileName, cfName, fgenName, error, warnings);
							
							WeldDev_FreeStuff freeStuff = (WeldDev_FreeStuff)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(freeFuncPtr, typeof(WeldDev_FreeStuff));
							freeStuff();
						}
						finally{
                            // The library is freed even when the converter throws. The temporary
                            // files are removed in the outer finally.
                            try { FreeLibrary(hLib); } catch { }
						}
					} else {
                        throw new ApplicationException("Could not find the correct function in the WeldDev DLL.");
                    }
				}
                else {
                    throw new ApplicationException("Could not load the necessary WeldDev DLL.");
                }
				
				// A nonzero converter result throws an error that carries the converter's error
				// text.
				if(ret != 0)
					throw new ArcLinkError(ArcLink.ErrorCode.WriteFailed, 0, ArcLink.Service.Write, ArcLink.Property.Value, 0, error.ToString());
				
				uint checksumCF = 0;
				uint checksumFG = 0;

				// Version 2001 writes CF at 0x9400 and FGen at 0xBC00. Any other version writes
				// only CF at 0x9800.
				if(version == 2001)
				{
					// Set up then calculate CF checksum
					uint addr = Mode0Location_v1;
					// above: initial address to store values into
					using(FileStream fs = new FileStream(cfName, FileMode.Open))
					{
						BinaryReader br = new BinaryReader(fs);
						int numWords = (int)(fs.Length / 2);
						// Addresses advance by one per 16-bit word. The checksum adds both bytes
						// of each word, for example 0x1234 adds 0x12 + 0x34 = 0x46. An odd
						// trailing byte is never sent.
						for(int i = 0; i < numWords; i++)
						{
							ushort word = br.ReadUInt16();
							WriteMemory(cnx, addr, word);
							checksumCF += (uint)( (word&0xff) + ((word&0xff00)>>8) );
							addr++;
						}
					}
					
					// Zero-fills CF space up to 0x9800 (0x400 words in all). It stops at 0x9800
					// and writes no padding once CF already reaches that address.
					while(addr < Mode0Location_v2)
					{
						// pad the space we don't use up to the v2 location with 0x00 
						WriteMemory(cnx, addr, 0x00);
						addr++;
					}
					
					// Set up then calculate FGen checksum
					addr = Mode0FGenLocation_v1;
					// above: initial address to store values into
					using(FileStream fs = new FileStream(fgenName, FileMode.Open))
					{
						BinaryReader br = new BinaryReader(fs);
						int numWords = (int)(fs.Length / 2);
						for(int i = 0; i < numWords; i++)
						{
							ushort word = br.ReadUInt16();
							WriteMemory(cnx, addr, word);
							checksumFG += (uint)( (word&0xff) + ((word&0xff00)>>8) );
							addr++;
						}
					}
					// Pads the FGen area to 1024 words.
					while(addr < Mode0FGenLocation_v1 + 1024)
					{
						// pad the space we don't use in the fgen section with 0x00
						WriteMemory(cnx, addr, 0x00);
						addr++;
					}
					
					// Verify our values with machine
					byte []result = cnx.Action(0, cLinkAction.General.CommitMode0, null);
					if(checksumCF != Functions.conv_endian(BitConverter.ToUInt32(result, 0)))
						throw new ApplicationException("Checksum of EDS data does not match checksum returned by machine.");
					if(checksumFG != Functions.conv_endian(BitConverter.ToUInt32(result, 4)))
						throw new ApplicationException("Checksum of FGen data does not match checksum returned by machine.");
				}
				else
				{
					// Set up then calculate CF checksum
					uint addr = Mode0Location_v2;
					// above: initial address to store values into
					uint length = 0;
					using(FileStream fs = new FileStream(cfName, FileMode.Open))
					{
						length = (uint)fs.Length;
						BinaryReader br = new BinaryReader(fs);
						int numWords = (int)(fs.Length / 2);
						for(int i = 0; i < numWords; i++)
						{
							ushort word = br.ReadUInt16();
							WriteMemory(cnx, addr, word);
							checksumCF += (uint)( (word&0xff) + ((word&0xff00)>>8) );
							addr++;
						}
					}
					
					// This version's commit sends the CF length in bytes.
					byte []lengthBytes = BitConverter.GetBytes(Functions.conv_endian(length));
					byte []result = cnx.Action(0, cLinkAction.General.CommitMode0, lengthBytes);
					if(checksumCF != Functions.conv_endian(BitConverter.ToUInt32(result, 0)))
						throw new ApplicationException("Checksum of EDS data does not match checksum returned by machine.");
				}
				
				// Reached only after the checksums match.
				WriteAttribute(cnx, cLinkAttributes.Switchboard.WeldMode, 0);
			}finally{
				try{
					File.Delete(cfName);
					File.Delete(fgenName);
				}catch {}
			}
		}
		#endregion
	}
	#endregion

	#region cLinkDevice class
	/// <summary>
	/// A cLink device entry as returned by the proxy device list.
	/// </summary>
	public class cLinkDevice
	{
		public string name;
		public uint serialNum;
		public byte deviceNumber;
		public byte deviceType;
		
		/// <summary>
		/// A 30-byte entry: device number, device type, 4-byte serial, then a 24-byte
		/// NUL-terminated name.
		/// </summary>
		public cLinkDevice(byte[] inBytes, int offset)
		{
			deviceNumber = inBytes[offset];
			deviceType = inBytes[offset+1];
			serialNum = Functions.conv_endian(BitConverter.ToUInt32(inBytes, offset + 2));
			name = Encoding.ASCII.GetString(inBytes, offset + 6, 24);
			int z = name.IndexOf('\0');
			if(z >= 0)
				name = name.Substring(0, z);
		}
	}
	#endregion
	
	#region cLinkAction class
	public class cLinkAction
	{
		#region Device Actions
		public enum General : int {
			/// <summary>
			/// Returns the starting address and size of the mode0 code
			/// </summary>
			GetCodeAddress = 0x0100,
			ReadMemory = 0x0101,
			WriteMemory = 0x0102,
			CommitMode0 = 0x0203
		}
		#endregion
		
		public cLinkAction ()
		{
		}
	}
	#endregion
}
