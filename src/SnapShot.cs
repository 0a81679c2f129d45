/*
 * Captures a machine's state over a GARSAREX_Connection into a snapshot file and reads such files
 * back. SaveSnapShot walks the objects returned by SearchObjects and appends typed records
 * (attributes, event log, fatal log, EEPROM) to a memory stream that starts with WSS1. It closes
 * the stream with a version-info record, then writes it to disk either compressed behind a WSS2
 * header and length or, if compression throws, as the raw WSS1 stream. SnapShotReader undoes the
 * optional compression and dispatches on each record's leading type byte to the container classes
 * below, so the byte layouts written here and parsed there must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using GARSAREX.ArcLink;
using static GARSAREX.ArcLink.Attributes;

namespace GARSAREX
{
	/// <summary>
	/// StatusText and isPartialSnapshot are instance state overwritten by each save, so they
	/// describe only the most recent call.
	/// </summary>
	public class SnapShot
	{
		/// <summary>
		/// Record type tags: every record in the uncompressed stream begins with one of these
		/// bytes, and SnapShotReader picks the layout to parse from it; REC_UI_MEM_OLD, REC_UI_MEM,
		/// REC_EE_MEM and REC_EE_MEM_G4800 are parsed by the reader but not emitted by
		/// SaveSnapShot's own code.
		/// </summary>
		public const byte REC_ATTRIBUTE = 0;
		public const byte REC_EVENT_LOG = 1;
		public const byte REC_FATAL_LOG = 2;
		public const byte REC_UI_MEM_OLD = 3;
		public const byte REC_EE_MEM = 4;
		public const byte REC_UI_MEM = 5;
		public const byte REC_EE_MEM_G4800 = 6;
		public const byte REC_EE_MEM_VAR = 7;
		public const byte REC_VERSIONINFO = 10;
		/// <summary>
		/// Each step overwrites this, including later success messages, so after a save it reflects
		/// only the latest step reached or the latest failure.
		/// </summary>
		private string statusText;
		public string StatusText
		{
			get { return statusText; }
		}
		/// <summary>
		/// Reset to false at the start of each save and set whenever an object's attributes, logs
		/// or EEPROM could not be read; the save still completes with whatever was gathered.
		/// </summary>
		private bool partialSnapshot;
		public bool isPartialSnapshot
		{
			get { return partialSnapshot; }
		}
		/// <summary>
		/// When false, SkipEEPROM answers false without reading anything, so every eligible
		/// object's EEPROM is dumped.
		/// </summary>
		private bool skipEepromForNonUI;
		public bool SkipEEPROMForNonUI
		{
			get { return skipEepromForNonUI; }
			set { skipEepromForNonUI = value; }
		}
		/// <summary>
		/// Returns true only when the option is on and the object's ClassID is one of the listed
		/// classes; if reading the class throws, the exception is swallowed and false is returned,
		/// so the EEPROM read is attempted anyway.
		/// </summary>
		private bool SkipEEPROM(GARSAREX_Connection cnx, int obj)
		{
			if (!skipEepromForNonUI)
				return false;
			try
			{
				ObjectClass cls = (ObjectClass)cnx.ReadShortAttribute(obj, General.ClassID);
				bool result = false;
				result |= cls == ObjectClass.WeldSeq;
				result |= cls == ObjectClass.WeldCont;
				result |= cls == ObjectClass.WireDrive;
				result |= cls == ObjectClass.GasCont;
				result |= cls == ObjectClass.SenseLead;
				result |= cls == ObjectClass.DeviceNet;
				result |= cls == ObjectClass.SmartWire;
				result |= cls == ObjectClass.Ethernet;
				result |= cls == ObjectClass.SpoolGun;
				result |= cls == ObjectClass.Robot;
				result |= cls == ObjectClass.PhaseGen;
				result |= cls == ObjectClass.ArcObject;
				result |= cls == ObjectClass.Reserved;
				result |= cls == ObjectClass.DNTravel;
				result |= cls == ObjectClass.ProdMon;
				result |= cls == ObjectClass.SpreadArc;
				result |= cls == ObjectClass.FluxHopper;
				result |= cls == ObjectClass.TractorTravel;
				result |= cls == ObjectClass.TravelCont;
				result |= cls == ObjectClass.RemoteController;
				result |= cls == ObjectClass.STTSwitch;
				result |= cls == ObjectClass.ACSwitch;
				result |= cls == ObjectClass.HFSwitch;
				result |= cls == ObjectClass.DNInterface;
				result |= cls == ObjectClass.PFC;
				result |= cls == ObjectClass.WaterCooler;
				result |= cls == ObjectClass.OrbControl;
				result |= cls == ObjectClass.Oscillator;
				result |= cls == ObjectClass.CtwdControl;
				result |= cls == ObjectClass.TigGas;
				result |= cls == ObjectClass.USB;
				result |= cls == ObjectClass.CANopen;
				result |= cls == ObjectClass.AnyBus;
				result |= cls == ObjectClass.Rover;
				result |= cls == ObjectClass.UserDefined;
				result |= cls == ObjectClass.MagArc;
				result |= cls == ObjectClass.BatteryMgr;
				result |= cls == ObjectClass.HybridCtrl;
				result |= cls == ObjectClass.TestObject;
				result |= cls == ObjectClass.DisabledWeldSeq;
				result |= cls == ObjectClass.DisabledWeldCont;
				result |= cls == ObjectClass.DisabledWireDrive;
				result |= cls == ObjectClass.DisabledGasCont;
				result |= cls == ObjectClass.DisabledSenseLead;
				result |= cls == ObjectClass.DisabledDeviceNet;
				result |= cls == ObjectClass.DisabledPhaseGen;
				result |= cls == ObjectClass.DisabledProdMon;
				result |= cls == ObjectClass.BootACDCSlave;
				result |= cls == ObjectClass.BootEnetSlave;
				result |= cls == ObjectClass.BootSlave;
				result |= cls == ObjectClass.BootMaster;
				return result;
			}
			catch { }
			return false;
		}
		/// <summary>
		/// Convenience overloads that pass no progress callback and no UI memory down to the full
		/// version.
		/// </summary>
		public void SaveSnapShot(GARSAREX_Connection cnx, string fileName, string machineSerialNumber)
		{
			SaveSnapShot(cnx, fileName, machineSerialNumber, null);
		}
		public void SaveSnapShot(GARSAREX_Connection cnx, string fileName, string machineSerialNumber, GARSAREX_Connection.SendFileProgressHandler progressCallback)
		{
			SaveSnapShot(cnx, fileName, machineSerialNumber, progressCallback, null);
		}
		/// <summary>
		/// Builds the whole snapshot in memory before the output file is created, and an existing
		/// file at fileName is deleted first, so a cancellation leaves no file at that path.
		/// Failures other than cancellation are collected in error, the file is still written with
		/// what was gathered, and the error is then rethrown as a plain Exception carrying message
		/// and stack trace.
		/// </summary>
		public void SaveSnapShot(GARSAREX_Connection cnx, string fileName, string machineSerialNumber, GARSAREX_Connection.SendFileProgressHandler progressCallback, byte[] uiMemoryBytes, string username = "none")
		{
			partialSnapshot = false;
			FileStream fs = null;
			MemoryStream ms = null;
			string error = "";
			try
			{
				// Subscribing the callback to the connection's OnReadMemoryProgress event lets the
				// connection report through it too; the removal in finally works because delegates
				// wrapping the same method compare equal.
				if (progressCallback != null)
					cnx.OnReadMemoryProgress += new GARSAREX_Connection.SendFileProgressHandler(progressCallback);
				if (File.Exists(fileName))
					File.Delete(fileName);
				ms = new MemoryStream();
				// The uncompressed stream starts with WSS1; the reader checks this inner header
				// again after decompressing.
				ms.Write(Encoding.ASCII.GetBytes("WSS1"), 0, 4);
				try
				{
					int[] objs = null;
					objs = cnx.SearchObjects();
					if (objs != null)
					{
						for (int o = 0; o < objs.Length; o++)
						{
							int[] attrs = null;
							// Any failure listing an object's attributes is treated like a null
							// result: its attribute records are skipped and the snapshot is marked
							// partial, but its logs are still attempted.
							try
							{
								attrs = cnx.SearchAttributes(objs[o]);
							}
							catch (ArcLinkError) { attrs = null; }
							catch (ServerException) { attrs = null; }
							catch (Exception) { attrs = null; }
							if (attrs != null)
							{
								statusText = "Reading attributes from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + "...";
								int cnt = 0;
								for (int a = 0; a < attrs.Length; a++)
								{
									// An attribute record is the REC_ATTRIBUTE byte followed by
									// whatever AppendToStream writes, and the reader relies on
									// GetFromStream consuming exactly that many bytes.
									ms.WriteByte(REC_ATTRIBUTE);
									SnapShotAttributeContainer attr = new SnapShotAttributeContainer();
									attr.Populate(cnx, objs[o], (ushort)attrs[a]);
									attr.AppendToStream(ms);
									if (progressCallback != null)
									{
										// Progress is the pre-increment index scaled to percent
										// and restarts for each object, so with 4 attributes the
										// callback sees 0, 25, 50, 75 and never 100; a false
										// return aborts the whole save through a UserCancelled
										// ServerException.
										if (!progressCallback(cnt++ * 100 / attrs.Length))
											throw new ServerException(ServerError.UserCancelled);
									}
								}
							}
							else
							{
								statusText = "Unable to read attributes from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + "...";
								partialSnapshot = true;
							}
							try
							{
								statusText = "Reading Event Log from Object " + objs[o].ToString() + "...";
								// Each stage reports 0 before starting so the user can cancel
								// between stages.
								if (progressCallback != null)
								{
									if (!progressCallback(0))
										throw new ServerException(ServerError.UserCancelled);
								}
								List<EventLogEntry> els = null;
								els = cnx.ReadEventLog(objs[o]);
								if (els != null)
								{
									for (int e = 0; e < els.Count; e++)
									{
										// An event record is 12 bytes: type, the object number's
										// low byte, 16-bit code, the first 4 bytes of the
										// timestamp's BitConverter form and the first 4 bytes of
										// Data, in the machine's byte order.
										ms.WriteByte(REC_EVENT_LOG);
										ms.WriteByte((byte)objs[o]);
										ms.Write(BitConverter.GetBytes((UInt16)els[e].Code), 0, 2);
										ms.Write(BitConverter.GetBytes(els[e].TimeStamp), 0, 4);
										ms.Write(els[e].Data, 0, 4);
									}
								}
								else
								{
									statusText = "Unable to read Events from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + "...";
									partialSnapshot = true;
								}
							}
							catch (ArcLinkError)
							{
							}
							catch (ServerException e)
							{
								// UserCancelled must propagate so the outer handler can abort;
								// other server errors only mark the snapshot partial, while an
								// ArcLinkError above is ignored without setting the flag.
								if (e.error == ServerError.UserCancelled)
									throw;
								statusText = "Unable to read Events from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to Server error...";
								partialSnapshot = true;
							}
							catch (Exception e)
							{
								statusText = "Unable to read Events from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to Exception error...";
								statusText += Environment.NewLine + Environment.NewLine;
								statusText += e.Message;
								partialSnapshot = true;
							}
							// Robot objects are excluded from fatal-log and EEPROM reads unless
							// their attributes could not be listed, in which case short-circuiting
							// skips this ClassID read. The read sits outside any per-object try,
							// so if it throws, the outer handler ends the object loop, the
							// remaining objects are skipped and the error is rethrown after the
							// file is written.
							if ((attrs == null) || ((ObjectClass)cnx.ReadShortAttribute(objs[o], General.ClassID) != ObjectClass.Robot))
							{
								int embeddedObjNum = -1;
								try
								{
									embeddedObjNum = cnx.ReadByteAttribute(objs[o], General.EmbeddedObjNum);
								}
								catch (ArcLinkError)
								{
									embeddedObjNum = -1;
									partialSnapshot = true;
									statusText = "Unable to read Fatals and EEPROM from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to ArcLink error...";
								}
								catch (ServerException)
								{
									embeddedObjNum = -1;
									partialSnapshot = true;
									statusText = "Unable to read Fatals and EEPROM from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to Server error...";
								}
								catch (Exception)
								{
									embeddedObjNum = -1;
									partialSnapshot = true;
									statusText = "Unable to read Fatals and EEPROM from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to Exception error...";
								}
								// The two bounds together admit only an embedded object number of
								// exactly 0, and the -1 left by a failed read is excluded, so
								// fatal logs and EEPROM are read only from objects reporting 0.
								if ((embeddedObjNum >= 0) && (embeddedObjNum <= 0))
								{
									try
									{
										statusText = "Reading Fatal Log from Object " + objs[o].ToString() + "...";
										if (progressCallback != null)
										{
											if (!progressCallback(0))
												throw new ServerException(ServerError.UserCancelled);
										}
										List<FatalLogEntry> fels = null;
										fels = cnx.ReadFatalLogFull(objs[o]);
										if (fels != null)
										{
											for (int f = 0; f < fels.Count; f++)
											{
												// A fatal record is 514 bytes: type, the object
												// number's low byte and exactly 512 bytes of Data.
												ms.WriteByte(REC_FATAL_LOG);
												ms.WriteByte((byte)objs[o]);
												ms.Write(fels[f].Data, 0, 512);
											}
										}
										else
										{
											statusText = "Unable to read Fatals from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + "...";
											partialSnapshot = true;
										}
									}
									catch (ArcLinkError)
									{
									}
									catch (ServerException e)
									{
										if (e.error == ServerError.UserCancelled)
											throw;
										statusText = "Unable to read Fatals from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to Server error...";
										partialSnapshot = true;
									}
									catch (Exception e)
									{
										statusText = "Unable to read Fatals from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to Exception error...";
										statusText += Environment.NewLine + Environment.NewLine;
										statusText += e.Message;
										partialSnapshot = true;
									}
									// EEPROM is read only after the fatal log, and SkipEEPROM may
									// veto it for listed classes when SkipEEPROMForNonUI is set.
									if (!SkipEEPROM(cnx, objs[o]))
									{
										try
										{
											statusText = "Reading EEPROM from Object " + objs[o].ToString() + "...";
											if (progressCallback != null)
											{
												if (!progressCallback(0))
													throw new ServerException(ServerError.UserCancelled);
											}
											uint addr = 0;
											uint size = 0;
											// addr and size are filled through ref; if either
											// stays zero the object gets no EEPROM record and no
											// partial flag.
											cnx.GetFirmwareAddress(objs[o], FirmwareFileType.EEPROM, ref addr, ref size);
											if ((addr > 0) && (size > 0))
											{
												// A reported size of 0xFFFF is treated as 65536
												// bytes, so both the read and the record's length
												// field use 0x10000.
												if (size == 0xFFFF) size = 0x10000;
												byte[] eeBytes = null;
												// Set only for an ArcLinkError from ReadMemory; in
												// that case the missing dump is not reported in
												// statusText or partialSnapshot.
												bool timeoutOccurred = false;
												try
												{
													eeBytes = cnx.ReadMemory(objs[o], addr, size);
												}
												catch (ArcLinkError) { eeBytes = null; timeoutOccurred = true; }
												catch (ServerException) { eeBytes = null; }
												catch (Exception) { eeBytes = null; }
												// After a failed read, each round waits 3 s and
												// pings the object with two attribute requests,
												// stopping after the first round that succeeds or
												// after three rounds (9 s of waiting if all fail);
												// the memory read itself is not repeated, so eeBytes
												// stays null.
												if (eeBytes == null)
												{
													int retryCount = 3;
													while (retryCount-- > 0)
													{
														Thread.Sleep(3000);
														try
														{
															cnx.ReadByteAttribute(objs[o], General.EmbeddedObjNum);
															Thread.Sleep(1000);
															cnx.SearchAttributes(objs[o]);
															Thread.Sleep(1000);
															retryCount = 0;
														}
														catch { }
													}
												}
												if (eeBytes != null)
												{
													// Variable EEPROM record: type, 16-bit ClassID,
													// object low byte, a zero pad byte, 32-bit size,
													// then size bytes of data, read back by
													// SnapShotEepromContainer with byteCount -1; writing
													// (int)size bytes needs eeBytes to hold at least
													// that many, otherwise the Exception handler below
													// reports it.
													ms.WriteByte(REC_EE_MEM_VAR);
													ms.Write(BitConverter.GetBytes(cnx.ReadShortAttribute(objs[o], General.ClassID)), 0, 2);
													ms.WriteByte((byte)objs[o]);
													ms.WriteByte(0);
													ms.Write(BitConverter.GetBytes(size), 0, 4);
													ms.Write(eeBytes, 0, (int)size);
													// After a successful read, waits 3 s and polls
													// EmbeddedObjNum, up to three rounds, until the
													// object answers before moving to the next object.
													int retryCount = 3;
													while (retryCount-- > 0)
													{
														Thread.Sleep(3000);
														try
														{
															cnx.ReadByteAttribute(objs[o], General.EmbeddedObjNum);
															Thread.Sleep(1000);
															retryCount = 0;
														}
														catch { }
													}
												}
												else if (!timeoutOccurred)
												{
													statusText = "Unable to read EE from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + "...";
													partialSnapshot = true;
												}
											}
										}
										catch (ArcLinkError)
										{
											statusText = "Unable to read EE address from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to ArcLink error...";
											partialSnapshot = true;
										}
										catch (ServerException e)
										{
											// Cancellation propagates out to abort the save; any
											// other failure in this EEPROM stage only marks the
											// snapshot partial.
											if (e.error == ServerError.UserCancelled)
												throw e;
											statusText = "Unable to read EE address from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to Server error...";
											partialSnapshot = true;
										}
										catch (Exception e)
										{
											statusText = "Unable to read EE address from Object " + objs[o].ToString() + " of " + objs.Length.ToString() + " due to Exception error...";
											statusText += Environment.NewLine + Environment.NewLine;
											statusText += e.Message;
											partialSnapshot = true;
										}
									}
								}
							}
						}
					}
					else
					{
						statusText = "Unable to read ArcLink Objects...";
						partialSnapshot = true;
					}
					// UI memory bytes are appended raw with no record-type byte of their own, so
					// the reader can parse them only if they already begin with a valid record tag
					// such as REC_UI_MEM.
					if (uiMemoryBytes != null)
						ms.Write(uiMemoryBytes, 0, uiMemoryBytes.Length);
				}
				catch (ServerException f)
				{
					// Cancellation escapes to finally without a file being written; any other
					// error is kept so the partial snapshot is still saved before it is rethrown.
					if (f.error == ServerError.UserCancelled)
						throw;
					error = f.Message + "\r\n" + f.StackTrace;
				}
				catch (Exception f)
				{
					error = f.Message + "\r\n" + f.StackTrace;
				}
				// The version record is written even after an error, as 532 zero-filled bytes:
				// version string at offset 0, username at 64 and serial number at 276.
				ms.WriteByte(REC_VERSIONINFO);
				byte[] info = new byte[532];
				Array.Clear(info, 0, info.Length);
				string version = "3.1.0.0";
				Array.Copy(Encoding.ASCII.GetBytes(version), 0, info, 0, version.Length);
				Array.Copy(Encoding.ASCII.GetBytes(username), 0, info, 64, username.Length);
				Array.Copy(Encoding.ASCII.GetBytes(machineSerialNumber), 0, info, 276, machineSerialNumber.Length);
				ms.Write(info, 0, info.Length);
				// dstLen starts as the uncompressed length, the capacity of compress; Compress
				// receives it by ref, and the value it leaves is the byte count written to the
				// file.
				int dstLen = (int)ms.Length;
				byte[] uncompress = new byte[ms.Length];
				ms.Seek(0, SeekOrigin.Begin);
				ms.Read(uncompress, 0, (int)ms.Length);
				fs = new FileStream(fileName, FileMode.CreateNew);
				byte[] compress = new byte[ms.Length];
				try
				{
					Compression.Compress(compress, ref dstLen, uncompress, (int)ms.Length);
					// The compressed file is WSS2, the first four bytes of the 8-byte uncompressed
					// length (its low 32 bits on little-endian machines), then the compressed
					// data; the reader's ToInt32 takes those four bytes back.
					fs.Write(Encoding.ASCII.GetBytes("WSS2"), 0, 4);
					fs.Write(BitConverter.GetBytes(ms.Length), 0, 4);
				}
				catch
				{
					// If compression throws, nothing has been written yet, so the file receives
					// the uncompressed stream itself, starting with WSS1, which the reader accepts
					// through its raw branch.
					Array.Copy(uncompress, compress, (int)ms.Length);
				}
				fs.Write(compress, 0, dstLen);
				fs.Flush();
				// Raised only after the file is flushed, so callers see the error while the
				// partial snapshot remains on disk.
				if (error != "")
					throw new Exception(error);
			}
			finally
			{
				if (progressCallback != null)
					cnx.OnReadMemoryProgress -= new GARSAREX_Connection.SendFileProgressHandler(progressCallback);
				if (fs != null)
				{
					fs.Close();
					fs = null;
				}
				if (ms != null)
				{
					ms.Close();
					ms = null;
				}
				GC.Collect();
			}
		}
	}

	/// <summary>
	/// Loads a whole snapshot in the constructor, filling the public lists in file order;
	/// versionInfo stays null if no version record is present and holds the last one if there are
	/// several.
	/// </summary>
	public class SnapShotReader
	{
		public List<SnapShotAttributeContainer> attributes;
		public List<EventLogEntry> eventLogs;
		public List<FatalLogEntry> fatalLogs;
		public List<SnapShotEepromContainer> eepromDumps;
		public SnapShotVersionInfoContainer versionInfo;
		public SnapShotReader(string fileName)
		{
			attributes = new List<SnapShotAttributeContainer>();
			eventLogs = new List<EventLogEntry>();
			fatalLogs = new List<FatalLogEntry>();
			eepromDumps = new List<SnapShotEepromContainer>();
			FileStream ss = null;
			MemoryStream ms = null;
			try
			{
				ss = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				ms = new MemoryStream();
				byte[] header = new byte[4];
				ss.Read(header, 0, 4);
				// Only the first three header bytes are checked here; the fourth selects
				// compressed (WSS2) or raw handling.
				if ((header[0] != 'W') || (header[1] != 'S') || (header[2] != 'S'))
					throw new System.ApplicationException("Incorrect file type.");
				if (header[3] == '2')
				{
					ss.Read(header, 0, 4);
					int destLen = BitConverter.ToInt32(header, 0);
					// Everything after the 8-byte outer header is the compressed payload.
					byte[] compress = new byte[ss.Length - ss.Position];
					ss.Read(compress, 0, (int)(ss.Length - ss.Position));
					// deflate cannot expand data by more than about 1032:1
					if ((destLen < 0) || ((long)destLen > (long)compress.Length * 1032L))
						throw new System.ApplicationException("Incorrect file type.");
					byte[] uncompress = new byte[destLen];
					try
					{
						// Any decompression failure becomes the same ApplicationException, and
						// destLen as updated by Decompress limits how much is copied.
						Compression.Decompress(uncompress, ref destLen, compress, compress.Length);
						ms.Write(uncompress, 0, destLen);
					}
					catch
					{
						throw new System.ApplicationException("Failed to uncompress this Snapshot file.");
					}
				}
				else
				{
					// Any fourth header byte other than '2' copies the file from its start, so the
					// raw data's own header is checked below; a WSS3 file, for example, fails that
					// check.
					ss.Seek(0, SeekOrigin.Begin);
					byte[] zbytes = new byte[ss.Length];
					ss.Read(zbytes, 0, (int)ss.Length);
					ms.Write(zbytes, 0, (int)ss.Length);
				}
				ms.Seek(0, SeekOrigin.Begin);
				BinaryReader reader = new BinaryReader(ms);
				header = reader.ReadBytes(4);
				// Both formats must yield a WSS1 stream at this point.
				if ((header[0] != 'W') || (header[1] != 'S') || (header[2] != 'S') || (header[3] != '1'))
					throw new System.ApplicationException("Incorrect file type.");
				// Records carry no length prefix, so each branch must consume exactly its own
				// layout; BinaryReader's fixed-size reads throw EndOfStreamException if a record
				// is cut short, and that escapes the constructor.
				while (ms.Position < ms.Length)
				{
					byte recordType = reader.ReadByte();
					if (recordType == SnapShot.REC_ATTRIBUTE)
					{
						SnapShotAttributeContainer ac = new SnapShotAttributeContainer();
						ac.GetFromStream(ms);
						attributes.Add(ac);
					}
					else if (recordType == SnapShot.REC_EVENT_LOG)
					{
						eventLogs.Add(new EventLogEntry(reader));
					}
					else if (recordType == SnapShot.REC_FATAL_LOG)
					{
						fatalLogs.Add(new FatalLogEntry(reader));
					}
					else if (recordType == SnapShot.REC_EE_MEM)
					{
						// The fixed-size EEPROM records share the 4-byte prefix but have no size
						// field: 16384 data bytes for REC_EE_MEM and 65536 for REC_EE_MEM_G4800.
						eepromDumps.Add(new SnapShotEepromContainer(reader, 16384));
					}
					else if (recordType == SnapShot.REC_EE_MEM_G4800)
					{
						eepromDumps.Add(new SnapShotEepromContainer(reader, 65536));
					}
					else if (recordType == SnapShot.REC_EE_MEM_VAR)
					{
						eepromDumps.Add(new SnapShotEepromContainer(reader, -1));
					}
					else if (recordType == SnapShot.REC_VERSIONINFO)
					{
						versionInfo = new SnapShotVersionInfoContainer(reader);
					}
					else if (recordType == SnapShot.REC_UI_MEM)
					{
						// UI memory records are skipped by fixed length, 29958 bytes for the
						// current form and 26694 for the old one, and their contents are not kept.
						reader.ReadBytes(29958);
					}
					else if (recordType == SnapShot.REC_UI_MEM_OLD)
					{
						reader.ReadBytes(26694);
					}
				}
			}
			finally
			{
				if (ss != null)
					ss.Close();
				if (ms != null)
					ms.Close();
			}
		}
	}
	/// <summary>
	/// One EEPROM dump; all three EEPROM record types share the prefix of 16-bit ClassID, object
	/// byte and pad byte.
	/// </summary>
	public class SnapShotEepromContainer
	{
		public ObjectClass obj0Class;
		public int objAddr;
		public byte[] data;
		public SnapShotEepromContainer(BinaryReader reader, int byteCount)
		{
			obj0Class = (ObjectClass)reader.ReadUInt16();
			objAddr = reader.ReadByte();
			// Skips the zero pad byte written after the object number.
			reader.ReadByte();
			// A byteCount of -1 (REC_EE_MEM_VAR) takes the size from the u32 before the data.
			data = reader.ReadBytes(byteCount < 0 ? reader.ReadInt32() : byteCount);
		}
	}
	public class SnapShotVersionInfoContainer
	{
		public string programVersion;
		public string userName;
		public string comment;
		/// <summary>
		/// Parses the 532-byte version record. With the writer's layout, bytes 128-131 are normally
		/// zero, so len becomes 148 and 144 bytes are skipped: 64 + 64 + 4 + 144 = 276, where the
		/// serial number was written, so comment receives the machine serial number from the last
		/// 256 bytes (276 + 256 = 532).
		/// </summary>
		public SnapShotVersionInfoContainer(BinaryReader reader)
		{
			byte[] v = reader.ReadBytes(64);
			// Each fixed field is NUL-padded; text is cut at the first NUL, and a field without
			// one keeps all its bytes.
			programVersion = Encoding.ASCII.GetString(v);
			int n = programVersion.IndexOf('\0');
			if (n >= 0)
				programVersion = programVersion.Substring(0, n);
			v = reader.ReadBytes(64);
			userName = Encoding.ASCII.GetString(v);
			n = userName.IndexOf('\0');
			if (n >= 0)
				userName = userName.Substring(0, n);
			int len = reader.ReadInt32();
			// A nonzero len makes the skipped gap len - 4 bytes, moving where the comment field is
			// read from.
			if (len == 0)
				len = 148;
			reader.ReadBytes(len - 4);
			v = reader.ReadBytes(256);
			comment = Encoding.ASCII.GetString(v);
			n = comment.IndexOf('\0');
			if (n >= 0)
				comment = comment.Substring(0, n);
		}
	}
}
