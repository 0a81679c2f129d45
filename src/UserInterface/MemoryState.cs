using System;
using GARSAREX.ArcLink;
using System.Collections.Generic;
using System.IO;

namespace GARSAREX.UserInterface
{
	/// <summary>
	/// Class to define a User Interface memory item.
	/// </summary>
	public class MemoryState
	{
		/// <summary>
		/// Constructor of MemoryState class.
		/// </summary>
		public MemoryState () 
		{
			parameters = new List<MemoryParameter>();


		}

		/// <summary>
		/// Reads the memory state from the machine.
		/// </summary>
		/// <param name="cnx">The ArcLink connection object.</param>
		/// <param name="obj">The source object ID.</param>
		/// <param name="head">The head ID.</param>
		/// <param name="memory">The interface memory ID.</param>
		/// <param name="procedureMem">if set to <c>true</c> [procedure mem].</param>
		/// <param name="backup_restore_snapshot">if set to <c>true</c> [backup_restore_snapshot].</param>
		/// <exception cref="ApplicationException"></exception>
		/// <exception cref="ArcLinkError"></exception>
		public void ReadFromMachine (GARSAREX_Connection cnx, int obj, int head, int memory, bool procedureMem, bool backup_restore_snapshot)
		{
			// Any ArcLinkError that escapes the steps below leaves the memory marked invalid
			// instead of propagating. ApplicationExceptions are handled per parameter further
			// down.
			try
			{
				// Request payload for the memory and limit reads: head ID, then interface memory
				// ID, one byte each.
				byte[] data = new byte[2];
				data[0] = (byte)head;
				data[1] = (byte)memory;

				// Read the interface memory name (not for procedures)
				if (!procedureMem)
				{
					name = UIFunctions.ReadMemoryName(cnx, obj, head, memory);
				}
				
				// Get the list of parameters to read
				paramIdList = UIFunctions.ReadParameterList(cnx, obj);
				limitIdList = UIFunctions.ReadParameterWithLimitList(cnx, obj);
				enumIdList = UIFunctions.ReadParameterWithEnumList(cnx, obj);
				
				// Create a storage element for each parameter
				parameters.Clear();
				// One entry is kept per parameter ID, in machine order. Every later block (values,
				// limits, per-parameter info) is matched by this position, not by ID.
				for (int i=0; i < paramIdList.Count; i++)
				{
					MemoryParameter p = new MemoryParameter();
					parameters.Add(p);
					p.paramID = paramIdList[i];
				}

				// Set the flags to indicate if a parameter has a user limits.
				for (int i=0; i < parameters.Count; i++)
				{
					parameters[i].hasLimits = false;
				}
				for (int i=0; i < limitIdList.Count; i++)
				{
					for (int j=0; j < parameters.Count; j++)
					{
						if (parameters[j].paramID == limitIdList[i])
							parameters[j].hasLimits = true;					
					}				
				}

				// Get the interface memory values from the machine
				if (procedureMem) {
					// SetBytes also sets valid. A reply that does not start with the memory data
					// type leaves it false, which skips every per-parameter read below.
					SetBytes(cnx.Action(obj, Actions.UserInterface.ReadProcMemory, data));
				}
				else {
					SetBytes(cnx.Action(obj, Actions.UserInterface.ReadUserMemory, data));		
				}

				// Get the user limits from the machine
				if (!procedureMem) {
					byte[] lb = cnx.Action(obj, Actions.UserInterface.ReadUserLimits, data);

					// The limit reply carries a two-byte prefix before the pairs. Pairs are
					// consumed in parameter order, only for parameters flagged hasLimits.
					int limitidx = 2;
					for (int i=0; i < parameters.Count; i++)
					{
						if (parameters[i].hasLimits) {
							// Reading stops before a pair that would run into the last bytes of
							// the reply. The remaining parameters keep the limits they already
							// had.
							if (limitidx >= lb.Length || (limitidx+2)>=lb.Length)
								break;
							// Low and high limits are big-endian signed 16-bit values in machine
							// units. They are scaled to real numbers further down.
							parameters[i].lowLimit = (short)Functions.conv_endian(BitConverter.ToUInt16(lb, limitidx));
							limitidx += 2;
							parameters[i].highLimit = (short)Functions.conv_endian(BitConverter.ToUInt16(lb, limitidx));
							limitidx += 2;
						}
					}
				}

				// Get the value information specific to each parameter
				int fail = 0;
				// Get the weld mode (procedure number)
				int weldMode = (int)parameters[0].value;
				for (int i=0; i < parameters.Count; i++) {
					try {
						// Once a parameter turns the memory invalid, the remaining parameters are
						// not read.
						if (valid)
							parameters[i].ReadFromMachine(cnx, obj, head, parameters[i].paramID, weldMode, backup_restore_snapshot);
					} 
					catch (ArcLinkError ae) {

						// A missing parameter invalidates the memory only for IDs above 63, or
						// when the first slot does not hold ID 0.
						if (ae.error == ErrorCode.ParameterNotFound) {						
							// If this is a HMI bit register, report it and mark not valid
							if (parameters[i].paramID > 63 || (i == 0 && parameters[i].paramID != 0) )
								valid = false;
						}

					}
					catch (ApplicationException ae) {
						// give the user unique messages for 129, on the front screen.
						if (backup_restore_snapshot == false && fail < 1) {
							// MemoryParameter throws with an empty message for invalid data, so
							// that case is not prompted.
							if (ae.Message != null && ae.Message != "") {					
								cnx.UserMessagingPrompt(ae.Message);
							}
							fail++;
						}

						// The weld mode is invalid or not supported.
						if (i == 0 && parameters[0].isRelevant == true) {
							// A failure on the weld mode slot marks it not relevant, so the
							// unsupported mode is not offered for editing.
							parameters[0].isRelevant = false;
						}

					}
				}

				// The limits are read as integers, they must be converted to real numbers
				for (int i=0; i < parameters.Count; i++)
				{
					// Scaling must run exactly once, after all raw integers are in place. For
					// example, raw 125 with 1 decimal place becomes 12.5. GetBytes multiplies back
					// by the same power of ten.
					parameters[i].absoluteHighLimit /= Functions.powersOfTen[parameters[i].decimalPlaces];
					parameters[i].absoluteLowLimit /= Functions.powersOfTen[parameters[i].decimalPlaces];
					parameters[i].lowLimit /= Functions.powersOfTen[parameters[i].decimalPlaces];
					parameters[i].highLimit /= Functions.powersOfTen[parameters[i].decimalPlaces];
					parameters[i].value /= Functions.powersOfTen[parameters[i].decimalPlaces];
					parameters[i].offValue /= Functions.powersOfTen[parameters[i].decimalPlaces];
				}

				// Set the flags to indicate a parameter has enumerations.
				for (int i=0; i < parameters.Count; i++)
				{
					parameters[i].hasEnumerations = false;
				}
				for (int i=0; i < enumIdList.Count; i++)
				{
					for (int j=0; j < parameters.Count; j++)
					{
						if (parameters[j].paramID == enumIdList[i])
						{
							// i indexes enumIdList and j indexes parameters. SetupEnumeration
							// needs both to look up the enumeration description.
							SetupEnumeration (cnx, obj, i, j);					
							parameters[j].hasEnumerations = true;
							// Parameter 59 is a bit field. Each enumeration entry names which bit
							// controls manual tuning of the parameter at the same position.
							if (parameters[j].paramID == (int)HMIMemoryParameters.ManualEnabled) {
                                // Manual and Auto Selections went though these functions, the machine returns the status for each param 59 bit.
                                bool crackfreeparameterselect = parameters[j].isRelevant;
                                // This reads the scaled value. For example, 0x05 enables manual
                                // tuning for entries whose enum value is 0 or 2, and disables it
                                // for 1, 3, 4 and 5.
                                short crackfreeparameterselectvalue = Convert.ToInt16(parameters[j].value);
								// Enumeration entry k is paired with parameters[k]. A parameter
								// with no entry (no list, or a shorter one) stays manually tunable.
								for (int k=0; k < parameters.Count; k++) {
									if (crackfreeparameterselect) {
                                        // The value 0xFF marks a position the machine does not
                                        // list. Such parameters stay manually tunable.
                                        if (parameters[j].enumerations != null && k < parameters[j].enumerations.Count && parameters[j].enumerations[k].EnumValue != 0xFF) {									
                                            switch (parameters[j].enumerations[k].EnumValue) 	{
                                                case 0:
                                                    parameters[k].manualEnabled = Convert.ToBoolean(crackfreeparameterselectvalue & 0x01);
                                                    break;
                                                case 1:
                                                    parameters[k].manualEnabled = Convert.ToBoolean((crackfreeparameterselectvalue & 0x02) >> 1);
										            break;
                                                case 2:
                                                    parameters[k].manualEnabled = Convert.ToBoolean((crackfreeparameterselectvalue & 0x04) >> 2);
										            break;
                                                case 3:
                                                    parameters[k].manualEnabled = Convert.ToBoolean((crackfreeparameterselectvalue & 0x08) >> 3);
										            break;
                                                case 4:
                                                    parameters[k].manualEnabled = Convert.ToBoolean((crackfreeparameterselectvalue & 0x10) >> 4);
										            break;
                                                case 5:
                                                    parameters[k].manualEnabled = Convert.ToBoolean((crackfreeparameterselectvalue & 0x20) >> 5);
										            break;
                                                default:	// Shouldn't happen
                                                    parameters[k].manualEnabled = true;
                                                    break;
                                            }
                                        }
                                        else {	// not returned in enumeration list on the machine
                                            parameters[k].manualEnabled = true;	
                                        }
									}
									else {
												// If crackfree check box is not checked, all params in memory can be tuned.
												// This is the case where the image is loaded with crack free off and manual tuning is false.
										parameters[k].manualEnabled = true;	
									}
								}
							}
						}
					}  
				} 
				
			} catch (ArcLinkError)
			{
				// Protocol failures anywhere in the read leave whatever was already filled in, but
				// flag the memory as invalid.
				valid = false;
			}
		}

		/// <summary>
		/// Setups the enumeration.
		/// </summary>
		/// <param name="cnx">The arclink connection object.</param>
		/// <param name="obj">The interface memory's object id.</param>
		/// <param name="i">The absoluteParamIdx item number.</param>
		/// <param name="j">The relativeParamIdx item number.</param>
		public void SetupEnumeration (GARSAREX_Connection cnx, int obj, int i, int j)
		{
			// The weld mode list is built from the weld controller's modes rather than from an
			// attribute enumeration. The -1 alid reflects this.
			if (parameters[j].paramID == (int)HMIMemoryParameters.WeldModeIndex) // Weld mode
			{
				// the parameters enum object id and weldMode have been stuffed into the "reserved"/unused place is memory.
				int uiobj = cnx.SearchObjects(0, ObjectClass.WeldCont, true)[0];
				parameters[j].enumurationObj = uiobj;
				parameters[j].enumurationAlid = -1;
				parameters[j].enumerationType = UIFunctions.ParamEnumType.SpecialNumberAndValue;
				
				List<ushort> weldModes = cnx.SearchWeldModes(uiobj);
				parameters[0].enumerations = new List<AttributeEnumeration>(1);
				// The zeroed 72-byte block gives WeldProcedureData empty procedure data. Only the
				// mode number is used for each entry.
				byte[]modeData = new byte[72];
				Array.Clear(modeData, 0, 72);
				WeldProcedureData mode = new WeldProcedureData(0, modeData);
				// Mode 0 is always the first choice, ahead of the modes the machine reports.
				AttributeEnumeration item = new AttributeEnumeration(mode.modeNumber, mode.modeNumber.ToString());
				parameters[0].enumerations.Add(item);

				for (int k=0; k < weldModes.Count; k++)
				{
					mode = new WeldProcedureData(weldModes[k], modeData);
					item = new AttributeEnumeration(mode.modeNumber, mode.modeNumber.ToString());
					parameters[0].enumerations.Add(item);
				}
			}   
			else if (parameters[j].paramID == 57) // Special built in Arc ID Numbers
			{
				// Arc ID # could be 1 to 255 directly or specific values on MSP.
				// The parameters enum object id and alid are not retreived from the machine so they are set to less then 0.
				parameters[j].enumerations = new List<AttributeEnumeration>((int)parameters[j].absoluteHighLimit+1);
				parameters[j].enumurationObj = -1;
				parameters[j].enumurationAlid = -1;
				parameters[j].enumerationType = UIFunctions.ParamEnumType.ListOfNumbers;

				AttributeEnumeration item = null;
				// Capacity is read back as the entry count, so it must stay equal to the size
				// requested above.
				int loop = parameters[j].enumerations.Capacity;
				for (int k=0; k < loop; k++)
				{
					item = new AttributeEnumeration(k,(k+1).ToString());
					parameters[j].enumerations.Add(item);
				}
			}
			else if (parameters[j].paramID == (int)HMIMemoryParameters.ManualEnabled) //Package Search and fill, Manual and Auto
			{
				// The parameter enumerations are separated from the machine's data table.
				// Depending on machine series, wow file controls the enumerations displayed.
				// These need to be filled manually using specific information for equipment and software being used.
                // This doesn't work for other parameter 59 bits, was designed for P59 manual select.
                parameters[j].enumerations = new List<AttributeEnumeration>();
				try
				{
					UIFunctions.ParamEnum pe = new UIFunctions.ParamEnum();
					parameters[j].enumerations = new List<AttributeEnumeration>(parameters.Count);
					Dictionary<byte, UIFunctions.ParamEnum> enumDictionary = new Dictionary<byte, UIFunctions.ParamEnum>();
					enumDictionary = UIFunctions.ReadParameterWithEnumDictionary(cnx, obj);
					// If enumIdList[i] is absent, pe keeps its default value.
					enumDictionary.TryGetValue(enumIdList[i], out pe);
				
					int uiobj = -1;
					// A negative object class means the enumeration has no machine object, and the
					// object ID stays -1.
					if ((int)pe.obcl < 0) {
						uiobj = -1;
					}
					else {
						uiobj = cnx.SearchObjects(0, pe.obcl, true)[0];
					}
                    parameters[j].enumurationObj = uiobj;
                    parameters[j].enumurationAlid = Convert.ToInt32(pe.alid);
                    parameters[j].enumerationType = pe.etype;
                    parameters[j].enumerations = P59_Manual_Auto_Select(cnx, parameters[j].enumurationObj);
				}
				catch 
				{
					// Any failure leaves enumerations null rather than empty, so consumers must
					// check for null.
					parameters[j].enumerations = null;
				}
			}
			else
			{
				parameters[j].enumerations = new List<AttributeEnumeration>();
				try
				{
					UIFunctions.ParamEnum pe = new UIFunctions.ParamEnum();
					Dictionary<byte, UIFunctions.ParamEnum> enumDictionary = new Dictionary<byte, UIFunctions.ParamEnum>();
					enumDictionary = UIFunctions.ReadParameterWithEnumDictionary(cnx, obj);
					enumDictionary.TryGetValue(enumIdList[i], out pe);
				
					int uiobj = -1;
					if ((int)pe.obcl < 0) {
						uiobj = -1;							
					}
					else {
						uiobj = cnx.SearchObjects(0, pe.obcl, true)[0];
					}
					parameters[j].enumurationObj = uiobj;
					parameters[j].enumurationAlid = Convert.ToInt32(pe.alid);
					parameters[j].enumerationType = pe.etype;
					parameters[j].enumerations = cnx.ReadAttributeEnumerationValues(parameters[j].enumurationObj, parameters[j].enumurationAlid);
				} catch
				{
					// As with parameter 59, failure yields null, not an empty list.
					parameters[j].enumerations = null;
				}
			}
		}

		/// <summary>
		/// Creates machine Enumeration list for Manual and Auto Selections.
		/// </summary>
		/// <param name="cnx">The arc link connection object.</param>
		/// <param name="obj">The source object id.</param>
		/// <returns></returns>
		private List<AttributeEnumeration> P59_Manual_Auto_Select(GARSAREX_Connection cnx, int obj)
		{
			return UIFunctions.ReadManualEnabledEnumList(cnx, obj);
		}
		
		/// <summary>
		/// Write the memory state to machine.
		/// </summary>
		/// <param name="cnx">The ArcLink connection object.</param>
		/// <param name="obj">The source object ID.</param>
		/// <param name="head">The head ID.</param>
		/// <param name="memory">The interface memory ID.</param>
		/// <param name="procedureMem">if set to <c>true</c> [procedure mem].</param>
		public void WriteToMachine (GARSAREX_Connection cnx, int obj, int head, int memory, bool procedureMem)
		{
			// The interface memory name is not part of a procedure
			if (!procedureMem)
				UIFunctions.WriteMemoryName(cnx, obj, head, memory, name);

			// Make sure the parameter list is setup correctly
			UIFunctions.WriteParameterList(cnx, obj, paramIdList);
			// Only the parameter and limit lists are pushed. The enumeration list is never written
			// back.
			UIFunctions.WriteParameterWithLimitList(cnx, obj, limitIdList);

			// Get the memory data values
			byte[] memoryBytes = GetBytes();
			// Payload layout is head, memory, data type 5 and one zero byte, followed by the
			// GetBytes block, including its checksum.
			byte[] wd = new byte[memoryBytes.Length+4];
			wd[0] = (byte)head;
			wd[1] = (byte)memory;
			wd[2] = 5;
			Array.Copy(memoryBytes, 0, wd, 4, memoryBytes.Length);
		
			// Send the memory
			if (procedureMem) {
				cnx.Action(obj, Actions.UserInterface.WriteProcMemory, wd);
			}
			else {
				cnx.Action(obj, Actions.UserInterface.WriteUserMemory, wd);
			}

			// Write the user limits (not part of a procedure)
			if (!procedureMem)
			{
			
				// Get the user limits
				wd = new byte[4+limitIdList.Count*4+2];
				wd[0] = (byte)head;
				wd[1] = (byte)memory;
				wd[2] = 5;
				int i=4;
				for (int j=0; j < parameters.Count; j++)
				{
					// Pairs are written in parameter order. This must match the order
					// ReadFromMachine consumes them in.
					if (parameters[j].hasLimits) 
					{
						double d = 0;
						// Rounding is half away from zero before narrowing: 12.46 with 1 decimal
						// place gives 124.6 + 0.5, which truncates to 125.
						d = parameters[j].lowLimit > 0 ? 0.5 : -0.5 ;
						Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)((parameters[j].lowLimit*Functions.powersOfTen[parameters[j].decimalPlaces])+d))), 0, wd, i, 2);
						i += 2;
						d = parameters[j].highLimit > 0 ? 0.5 : -0.5 ;
						Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)((parameters[j].highLimit*Functions.powersOfTen[parameters[j].decimalPlaces])+d))), 0, wd, i, 2);
						i += 2;
					}
				}
				// The checksum is the byte sum of everything before it, head and memory bytes
				// included, wrapping at 16 bits.
				ushort cs = 0;
				for (int j = 0; j < i; j++)
					cs += wd[j];
				Array.Copy(BitConverter.GetBytes(Functions.conv_endian(cs)), 0, wd, i, 2);
				i += 2;

				// Send the user limits
				cnx.Action(obj, Actions.UserInterface.WriteUserLimits, wd);
			}

			// Finish up
			cnx.Action(obj, Actions.UserInterface.ClearParamLists);

		}
		
		/// <summary>
		/// Reads an interface memory state from a WMP file.
		/// </summary>
		/// <param name="r">A binary reader for the source file.</param>
		/// <param name="procedureMem">if set to <c>true</c> [procedure mem].</param>
		public void ReadFromStream (BinaryReader r, bool procedureMem)
		{
			// The file layout is a name, a 250-byte memory block, a 244-byte limit block, and 26
			// bytes per parameter. The last three are absent for procedures.
			byte[] wd;
			if (!procedureMem)
			{
				name = "";
				byte b;
				// The name is read byte by byte up to a zero terminator. An end of stream before
				// the terminator throws.
				do
				{
					b = r.ReadByte();
					if (b > 0)
						name += ((char)b).ToString();
				} 
				while (b > 0);
			}
			// This also runs for procedures, converting the name left from before.
			name = UIFunctions.MSP4ToAscii(name);
	
			// Create a storage element for each parameter
			parameters.Clear();
			// The ID lists are not stored in the file. The caller must have set paramIdList and
			// limitIdList to match the file's parameter order.
			for (int i=0; i < paramIdList.Count; i++)
			{
				MemoryParameter p = new MemoryParameter();
				parameters.Add(p);
				p.paramID = paramIdList[i];
			}

			// Set the flags to indicate if a parameter has a user limit.
			for (int i=0; i < parameters.Count; i++)
			{
				parameters[i].hasLimits = false;
			}
			for (int i=0; i < limitIdList.Count; i++)
			{
				for (int j=0; j < parameters.Count; j++)
				{
					if (parameters[j].paramID == limitIdList[i])
						parameters[j].hasLimits = true;					
				}				
			}

			// The block begins with the data type, so SetBytes rejects it unless the first byte is
			// 5.
			wd = r.ReadBytes(250);
			SetBytes (wd);
	
			// Get the user limits
			if (!procedureMem)
			{
				byte[] lb = r.ReadBytes(244);
				// The two-byte prefix holds the data type and reserved byte written by
				// WriteToStream.
				int limitidx = 2;
				for (int i=0; i < parameters.Count; i++)
				{
					if (parameters[i].hasLimits) 
					{
						if (limitidx >= lb.Length || (limitidx+2)>=lb.Length)
							break;
						parameters[i].lowLimit = (short)Functions.conv_endian(BitConverter.ToUInt16(lb, limitidx));
						limitidx += 2;
						parameters[i].highLimit = (short)Functions.conv_endian(BitConverter.ToUInt16(lb, limitidx));
						limitidx += 2;
					}
				}


				// The value information specific to each parameter
				for (int i=0; i < parameters.Count; i++)
				{
					// Per-parameter records hold no decimal places or units. Those values come
					// from the memory block read above.
					wd = r.ReadBytes(26);
					parameters[i].SetBytes(wd);
				}
			}

			// The limits are read as integers, they must be converted to real numbers
			for (int i=0; i < parameters.Count; i++)
			{
				// The file stores the same integers as the machine, so the same single scaling
				// applies here.
				parameters[i].absoluteHighLimit /= Functions.powersOfTen[parameters[i].decimalPlaces];
				parameters[i].absoluteLowLimit /= Functions.powersOfTen[parameters[i].decimalPlaces];
				parameters[i].lowLimit /= Functions.powersOfTen[parameters[i].decimalPlaces];
				parameters[i].highLimit /= Functions.powersOfTen[parameters[i].decimalPlaces];
				parameters[i].value /= Functions.powersOfTen[parameters[i].decimalPlaces];
				parameters[i].offValue /= Functions.powersOfTen[parameters[i].decimalPlaces];
			}

		}

		/// <summary>
		/// To set and initialize the enumeration members properly.
		/// </summary>
		public void ReadFromConstants(bool procedureMem)
		{
			// Setup the parameters and lists

			// Set up the IdLists
			List<byte> penum = UIFunctions.ReadParameterWithEnumList(null, -1);
			enumIdList = new List<byte>();
			for (int i=0; i < penum.Count; i++)
			{
				enumIdList.Add(penum[i]);
			}

			// Set the something dealing with enumerations
			for (int i=0; i < parameters.Count; i++)
			{
				parameters[i].hasEnumerations = false;
			}
			for (int i=0; i < enumIdList.Count; i++)
			{
				for (int j=0; j < parameters.Count; j++)
				{
					if (parameters[j].paramID == enumIdList[i])
					{
						// hasEnumerations stays false for every parameter here. The loop only
						// visits the matching IDs.
						parameters[j].hasEnumerations = false;					
					}
				}  
			}

		}

		/// <summary>
		/// Writes the memory state to a WMP file.
		/// </summary>
		/// <param name="r">A binary writer for the destination file</param>
		/// <param name="head">The head ID.</param>
		/// <param name="memory">The interface memory ID.</param>
		/// <param name="procedureMem">if set to <c>true</c> [procedure mem].</param>
		public void WriteToStream (BinaryWriter r, int head, int memory, bool procedureMem)
		{
			// Write the memory name (not as part of a procedure)
			if (!procedureMem)
			{
				// The name converted by AsciiToMSP4 is written for the length of the unconverted
				// name, then terminated with a zero byte.
				r.Write(System.Text.Encoding.ASCII.GetBytes(UIFunctions.AsciiToMSP4(name)), 0, name.Length);
				r.Write((byte)(0));
			}

			// A fixed 250-byte block holds GetBytes output of 8 + 4 × count bytes, so at most 60
			// parameters fit. Unused bytes stay zero.
			byte[] wd = new byte[250];
			wd[0] = 5; // Memory data type
			wd[1] = 0; // Reserved
			byte[] memoryBytes = GetBytes();
			Array.Copy(memoryBytes, 0, wd, 2, memoryBytes.Length);
			r.Write(wd, 0, 250);

			// The user limits (not as part of a procedure)
			if (!procedureMem)
			{
				// A fixed 244-byte block holds 2 + 4 × limited + 2 bytes, so at most 60 parameters
				// with limits fit.
				wd = new byte[244]; 
				wd[0] = 2; // Data type
				wd[1] = 0; // Reserved
				int i=2;
				for (int j=0; j < parameters.Count; j++)
				{
					if (parameters[j].hasLimits) 
					{
						double d = 0;
						d = parameters[j].lowLimit > 0 ? 0.5 : -0.5 ;
						Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)(parameters[j].lowLimit*Functions.powersOfTen[parameters[j].decimalPlaces]+d))), 0, wd, i, 2);
						i += 2;
						d = parameters[j].highLimit > 0 ? 0.5 : -0.5 ;
						Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)(parameters[j].highLimit*Functions.powersOfTen[parameters[j].decimalPlaces]+d))), 0, wd, i, 2);
						i += 2;
					}
				}
				// The checksum covers the data type byte and the pairs, as on the machine write.
				ushort cs = 0;
				for (int j = 0; j < i; j++)
					cs += wd[j];
				Array.Copy(BitConverter.GetBytes(Functions.conv_endian(cs)), 0, wd, i, 2);
				i += 2;
				r.Write(wd, 0, 244);

				// The parameter value data
				for (int j=0; j < parameters.Count; j++)
				{
					// Each parameter is written as exactly 26 bytes, matching the 26-byte reads in
					// ReadFromStream.
					r.Write(parameters[j].GetBytes(), 0, 26);
				}
			
			}
			
		}

		
		/// <summary>
		/// Processes the ArcLink array of bytes into their meanings specific to this class.
		/// </summary>
		/// <param name="inBytes">The source array of ArcLink bytes.</param>
		public void SetBytes(byte[] inBytes)
		{
			int i=0;
			// Byte 0 must be data type 5. Anything else marks the memory invalid and leaves the
			// parameters untouched.
			if (inBytes[i++] == 5)
			{
				// Data Type = inBytes[i]; // Ignored
				i++;
				valid = inBytes[i++] == 0 ? false : true;
				userLimitsEnabled = inBytes[i++] == 0 ? false : true;
				relevanceFlags = inBytes[i++];
				workpointUnits = (Units)inBytes[i++];
				trimUnits = (Units)inBytes[i++];
				i++;  // unused byte

				// The 6-byte header and 2-byte checksum surround 4-byte records. For example, 250
				// bytes hold (250 - 8) / 4 = 60 records. Records beyond parameters.Count are
				// ignored.
				int limit = (inBytes.Length - 8) / 4;
				if (limit > parameters.Count)
					limit = parameters.Count;
				for (int j=0; j < limit; j++)
				{
					// Values stay raw integers here. The caller divides by 10^decimalPlaces
					// afterwards.
					parameters[j].decimalPlaces = inBytes[i++];
					parameters[j].units = (Units)inBytes[i++];
					parameters[j].value = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, i));
					i += 2;
				}
			}
			else 
				valid = false;
		}
		
		/// <summary>
		/// Processes the memory state to an ArcLink array of bytes.
		/// </summary>
		/// <returns>The memory state as an array of ArcLink bytes.</returns>
		public byte[] GetBytes()
		{
			// Layout is 6 header bytes, 4 bytes per parameter and a 2-byte checksum. The data type
			// byte is not included; callers prepend it.
			byte[] outBytes = new byte[8+parameters.Count*4];
			int i = 0;
			outBytes[i++] = (byte) (valid ? 1 : 0);
			outBytes[i++] = (byte) (userLimitsEnabled ? 1: 0);
			outBytes[i++] = (byte) relevanceFlags;
			outBytes[i++] = (byte) workpointUnits;
			outBytes[i++] = (byte) trimUnits;
			i++; // for use later
		
			for (int j=0; j < parameters.Count; j++)
			{
				outBytes[i++] = parameters[j].decimalPlaces;
				outBytes[i++] = (byte)parameters[j].units;
				double d = 0;
				d = parameters[j].value > 0 ? 0.5 : -0.5 ;
				// The scaled value is rounded half away from zero, then stored big-endian.
				Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)(parameters[j].value*Functions.powersOfTen[parameters[j].decimalPlaces]+d))), 0, outBytes, i, 2);
				i += 2;
			}
			// The byte sum covers the header and records, wrapping at 16 bits.
			ushort cs = 0;
			for (int j = 0; j < i; j++)
				cs += outBytes[j];
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian(cs)), 0, outBytes, i, 2);
			i += 2;

			return outBytes;
		}	
		/// <summary>
		/// Validity flag indicating of the memory state is valid.
		/// </summary>
		public bool valid;

		/// <summary>
		/// Status flag indicating of user limits are enabled.
		/// </summary>
		public bool userLimitsEnabled;
		
		/// <summary>
		/// Bit field of the relevance flags for each parameter.
		/// </summary>
		public byte relevanceFlags;
		
		/// <summary>
		/// The units for workpoint/manual value.
		/// </summary>
		public Units workpointUnits;
		
		/// <summary>
		/// The units for trim.
		/// </summary>
		public Units trimUnits;
		
		/// <summary>
		/// Name of the memory state.
		/// </summary>
		public string name = "";
		
		/// <summary>
		/// The list of parameter's IDs in this memory state.
		/// </summary>
		public List<byte> paramIdList;
		
		/// <summary>
		/// The list of parameter's IDs with user limits within this memory state.
		/// </summary>
		public List<byte> limitIdList;

		/// <summary>
		/// The list of parameter's IDs with enumerations within this memory state.
		/// </summary>
		public List<byte> enumIdList;
		
		/// <summary>
		/// The list of parameters whithin this memory state.
		/// </summary>
		public List<MemoryParameter> parameters;
		
	}

	/// <summary>
	/// Class defining an single parameter's state.
	/// </summary>
	public class MemoryParameter
	{
		/// <summary>
		/// Constructor of MemoryParameter class.
		/// </summary>
		public MemoryParameter ()
		{
			// Enable manual tuning, this is used for Manual/Auto Selects
			manualEnabled = true;
		}

		/// <summary>
		/// Reads the memory parameter state from the machine.
		/// </summary>
		/// <param name="cnx">The arclink connection object.</param>
		/// <param name="obj">The source object id.</param>
		/// <param name="head">The head id.</param>
		/// <param name="parameter">The parameter for this state.</param>
		/// <param name="weldMode">The weld mode/procedure for this state.</param>
		/// <param name="backup_restore_snapshot">if set to <c>true</c> [backup_restore_snapshot].</param>
		/// <exception cref="ApplicationException">Applicationexception</exception>
		/// <exception cref="ArcLinkError">The arclink error reading the machine.</exception>
		public void ReadFromMachine (GARSAREX_Connection cnx, int obj, int head, int parameter, int weldMode, bool backup_restore_snapshot)
		{
			// Three request forms are tried in turn, newest first. Only the newest allows editing
			// of the enumeration list.
			try
			{
				byte[] data = new byte[4];
				Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)weldMode)), 0, data, 0, 2);
				data[2] = (byte)head;
				data[3] = (byte)parameter;
				// Payload is the weld mode as a big-endian 16-bit value, then head, then parameter
				// ID.
				SetBytes(cnx.Action(obj, Actions.UserInterface.GetParamInfo3, data));
				allowEdit = true;
			} catch (ArcLinkError ae)
			{
				if (ae.error == ErrorCode.ActionNotFound) 
				{
					// Some machines (the old CP systems) do no recognize the first message, read info from memory instead
					try
					{
						byte[] data = new byte[4];
						Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)weldMode)), 0, data, 0, 2);
						data[2] = (byte)head;
						data[3] = (byte)parameter;
						SetBytes(cnx.Action(obj, Actions.UserInterface.GetParamInfo, data));
						allowEdit = false;
					}
					catch (ArcLinkError ale)
					{
						if (ale.error == ErrorCode.ActionNotFound) 
						{
							// Some older machines do no recognize the current GetParamInfo messages, use the old one instead
							byte[] data = new byte[3];
							data[0] = (byte)head;
							data[1] = (byte)weldMode;
							data[2] = (byte)parameter;
							SetBytes(cnx.Action(obj, Actions.UserInterface.GetParamInfoOld, data));
							allowEdit = false;
						}
						else if (ale.error == ErrorCode.InvalidData)
						{
							allowEdit = false;
							if (backup_restore_snapshot == false)
								throw new ApplicationException("", ale);
						}
						else
						{							
							allowEdit = false;
							throw ale;
						}
					}
				}
				else if (ae.error == ErrorCode.InvalidData)
				{
					allowEdit = false;
					// A 200 ms pause follows before the error is reported.
					System.Threading.Thread.Sleep(200);
                    if (!backup_restore_snapshot)
						throw new ApplicationException("", ae);
				}
				else
				{
					allowEdit = false;
					System.Threading.Thread.Sleep(200);
					throw ae;
				}
			}
		}
		
		/// <summary>
		/// Processes the arclink array of bytes into their meanings specific to this class.
		/// </summary>
		/// <param name="inBytes">The source array of arraylink bytes.</param>
		public void SetBytes(byte[] inBytes)
		{
			int i=0;
			// The name field is 17 ASCII bytes, cut at the first zero and trimmed.
			name = System.Text.Encoding.ASCII.GetString(inBytes, i, 17);
			i += 17;
			int j = name.IndexOf('\0');
			if (j >= 0)
				name = name.Substring(0, j);
            name = name.Trim();
			i++; // unused byte
			// Offsets: low limit at 18, high limit at 20, relevant flag at 22, off-value flag at
			// 23, off value at 24. All values are big-endian.
			absoluteLowLimit = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, i));
			i += 2;
			absoluteHighLimit = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, i));
			i += 2;
			isRelevant = inBytes[i++] == 0 ? false : true;
			useOffValue = inBytes[i++] == 0 ? false : true;
			offValue = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, i));
			i += 2;
			// Decimal places and units exist only in replies longer than 26 bytes. 26-byte file
			// records keep the values already set from the memory block.
			if (inBytes.Length > i) 
			{
				decimalPlaces = inBytes[i++];
				units = (Units)inBytes[i++];
			}
		}

		/// <summary>
		/// Processes the memory parameter state to a arraylink array of bytes.
		/// </summary>
		/// <returns>The arraylink bytes for this state-</returns>
		public byte[] GetBytes()
		{
			// The 26-byte record omits decimal places and units, which are stored with the memory
			// block instead.
			byte[] outBytes = new byte[26];			
			int i=0;
			// The name is copied for its full length. Byte 16 is then forced to zero, so names
			// longer than 16 characters lose their later characters.
			System.Array.Copy(System.Text.Encoding.ASCII.GetBytes(name), outBytes, name.Length);
			i += 16;
			outBytes[i++] = 0;
			i++; // the dummy byte that wasn't read
			double d;
			d = absoluteLowLimit > 0 ? 0.5f : -0.5f ;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)(absoluteLowLimit * Functions.powersOfTen[decimalPlaces]+d))), 0, outBytes, i, 2);
			i += 2;
			d = absoluteHighLimit > 0 ? 0.5 : -0.5 ;
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)(absoluteHighLimit * Functions.powersOfTen[decimalPlaces]+d))), 0, outBytes, i, 2);
			i += 2;
			outBytes[i++] = (byte)(isRelevant ? 1 : 0);
			outBytes[i++] = (byte)(useOffValue ? 1 : 0);
			d = offValue > 0 ? 0.5f : -0.5f ;
			// The off value is scaled and rounded like the limits. It ends the record at bytes 24
			// and 25.
			Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)(offValue * Functions.powersOfTen[decimalPlaces]+d))), 0, outBytes, i, 2);

			return outBytes;
		}
			
		/// <summary>
		/// Minimum value as reported by the machine in machine units.
		/// </summary>
		public double absoluteLowLimit;
		/// <summary>
		/// Maximum value as reported by the machine in machine units.
		/// </summary>
		public double absoluteHighLimit;
		/// <summary>
		/// Flag indicating of the parameter is relevant for it's memory state and weld mode.
		/// </summary>
		public bool isRelevant;
		/// <summary>
		/// Flag indicating of the parameter's off value should be used for the memory state and weld mode.
		/// </summary>
		public bool useOffValue;
		/// <summary>
		/// The off (forced) value as read from the machine as an integer in machine units/decimal places.
		/// </summary>
		public double offValue;

		/// <summary>
		/// The ID as reported by the machine for the memory state and weld mode.
		/// </summary>
		public byte paramID;
		/// <summary>
		/// The decimal places for the value as reported by the machine.
		/// </summary>
		public byte decimalPlaces;
		/// <summary>
		/// The units for the value as reported by the machine.
		/// </summary>
        public Units units;
		/// <summary>
		/// Name of the parameter as reported by the machine.
		/// </summary>
		public string name = "";
		/// <summary>
		/// The value of the parameter in machine units/decimal places.
		/// </summary>
        public double value;
        /// <summary>
        /// Sets if manual tuning is enabled or disabled, used for Manual and Auto Select parameters.
        /// </summary>
		public bool manualEnabled = true;


		/// <summary>
		/// A flag indicating if a parameter is limited by user limits.
		/// </summary>
		public bool hasLimits;
		/// <summary>
		/// The minimum user limit for the parameter.
		/// </summary>
		public double lowLimit;
		/// <summary>
		/// The maximum user limit for the parameter.
		/// </summary>
		public double highLimit;

		/// <summary>
		/// A flag indicating the enumeration list is editable.
		/// </summary>
		public bool allowEdit;
		/// <summary>
		/// A flag indicating if a parameter has an enumeration list of possible values.
		/// </summary>
		public bool hasEnumerations;
		/// <summary>
		/// The enumeration list of possible values.
		/// </summary>
		public List<AttributeEnumeration> enumerations;
		/// <summary>
        /// Enumeration Object, where the Enumerations are for this parameter.
		/// </summary>
		public int enumurationObj = -1;
		/// <summary>
        /// Enumeration Attribute for this parameter.
		/// </summary>
		public int enumurationAlid = -1;
		/// <summary>
        /// Enumeration Type for this parameter.
		/// </summary>
		public UIFunctions.ParamEnumType enumerationType = UIFunctions.ParamEnumType.ListOfNumbers;

		/// <summary>
		/// A flag indicating if user limits are enabled for this memory state and weld mode.
		/// </summary>
        public bool userLimitsEnabled;
		/// <summary>
		/// A flag indicating if user limits include automatic settings for this memory state and weld mode.
		/// </summary>
        public bool userLimitsIncludeAuto;
		/// <summary>
		/// A flag indicating if user limits include the off value for this memory state and weld mode.
		/// </summary>
		public bool userLimitsIncludeOff;
		/// <summary>
		/// A flag indicating if user limits include lower limit of the parameter.
		/// </summary>
        public bool lowerLimitOff;

		
		/// <summary>
		/// Flag indicating if automatic is allowed for this parameter.
		/// </summary>
		public bool automaticSettable;


		/// <summary>
		/// Flag indicating if the automatic value is supported for this parameter.
		/// </summary>
		public bool automaticSupported;


		/// <summary>
		/// Flag indicating the the off value is supported for this parameter.
		/// </summary>
		public bool offSupported;
		
		/// <summary>
		/// Automatic Value that was calculated by the power source.
		/// </summary>
		public double automaticValue;

       	/// <summary>
		/// Operating Status of the parameter.
		/// </summary>
		public HMIParameterOperatingStatus OperatingStatus;
	}
}
