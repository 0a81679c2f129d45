using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Net;
using System.IO;

using System.Diagnostics;

using System.Runtime.InteropServices;

using GARSAREX.ArcLink;
using GARSAREX.Support;
using GARSAREX.GARSAREXObjects;

namespace GARSAREX
{
    /// <summary>
	/// defines a GARSAREX_Connection, the base of all ArcLink connections
	/// </summary>
    public abstract class GARSAREX_Connection
    {
        #region various types
        public int SendingDataEx;
        protected bool connected;
        public int Retries;
        protected bool UseGARSAREXCache;
        protected bool isNewHat; 
        protected bool UpdatingSessionId;

        private Thread sessionThread;
        private bool sessionThreadKaput;
        private bool autoReconnectKaput;
        protected bool keepAliveKaput;
                

        private GARSAREXModuleManager _moduleManager = null;
        
        protected bool enableStats;
        protected bool autoClearStats;
        protected long statNumRetries;
        protected int numConnects;
        protected AvgResponseList[] avgStatsList;
        protected System.Collections.Generic.List<bool> listOfCANObjects;

        protected System.Collections.Generic.List<CachedAttribute> attributeCache;

        /// <summary>
        /// Holds the status of keepAlive mechanism. This should be false to conserve bandwidth during communications.
        /// </summary>
        protected bool keepAlive;
        protected GARSAREXObjectList CachedObjects;
        #endregion

        #region Bootstrap dll
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        internal delegate void WeldDev_FreeStuff();
        internal delegate int WeldDev_ImportAndExportWeldMode(string fileName, string exportName, uint cfAddress, uint fgenAddress, StringBuilder errorStr, StringBuilder warningStr);
        #endregion

        #region actions
        public byte[] Action(int obj, object actionId) { return Action(obj, (int)actionId, (byte[])null); }

        public byte[] Action(int obj, object actionId, byte[] inBytes) { return Action(obj, (int)actionId, inBytes); }

        public byte[] Action(int obj, int actionId, byte[] inBytes)
        {            
            return ArcLinkTransaction(inBytes, obj, 
				ArcLink.Service.Action, (ushort)actionId, 
				ArcLink.Property.Value, ArcLink.WeldSeqState.Idle);
        }

        public void Noop(int obj) { Action(obj, ArcLink.Actions.General.Noop); }
        #endregion

        #region attributes
        public string ReadAttributeEnumeration(int obj, object alid, int whichEnum) { return ReadAttributeEnumeration(obj, Convert.ToInt32(alid), whichEnum); }
        public string ReadAttributeEnumeration(int obj, int alid, int whichEnum)
        {
            byte[] actionPayload = new byte[3];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)alid)), 0, actionPayload, 0, 2);
            actionPayload[2] = (byte)whichEnum;
            byte[] inBytes = Action(obj, Actions.General.ReadEnumString, actionPayload);
            // The last byte of the reply is dropped as the string terminator.
            return Encoding.ASCII.GetString(inBytes, 0, inBytes.Length - 1);
        }

        public string ReadAttributeEnumeration(int obj, object alid) { return ReadAttributeEnumeration(obj, Convert.ToInt32(alid)); }
        public string ReadAttributeEnumeration(int obj, int alid)
        {
            byte[] actionPayload = new byte[3];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)alid)), 0, actionPayload, 0, 2);
            // The current value of the attribute is used as the enum index, so only indices 0 to
            // 255 are reachable.
            actionPayload[2] = (byte)Convert.ToInt16(ReadAttribute(obj, alid));
            byte[] inBytes = Action(obj, Actions.General.ReadEnumString, actionPayload);
            return Encoding.ASCII.GetString(inBytes, 0, inBytes.Length - 1);
        }

        public System.Collections.Generic.List<ArcLink.AttributeEnumeration> ReadAttributeEnumerationValues(int obj, object alid) { return ReadAttributeEnumerationValues(obj, Convert.ToInt32(alid)); }
        public System.Collections.Generic.List<ArcLink.AttributeEnumeration> ReadAttributeEnumerationValues(int obj, int alid)
        {
            System.Collections.Generic.List<ArcLink.AttributeEnumeration> enums = new System.Collections.Generic.List<ArcLink.AttributeEnumeration>();
            ArcLink.PropertyType pt = ReadAttributeType(obj, alid);

            int bitCount = 0;
            uint lowMask = 0;
            uint hiMask = 0;

            // Types other than the three enumerated widths leave bitCount at 0, which gives an
            // empty list.
            if (pt == PropertyType.Enumerated1)
            {
                lowMask = ReadByteAttribute(obj, alid, WeldSeqState.Idle, Property.LowLimit);
                hiMask = ReadByteAttribute(obj, alid, WeldSeqState.Idle, Property.HighLimit);
                bitCount = 8;
            }
            else if (pt == PropertyType.Enumerated2)
            {
                lowMask = ReadShortAttribute(obj, alid, WeldSeqState.Idle, Property.LowLimit);
                hiMask = ReadShortAttribute(obj, alid, WeldSeqState.Idle, Property.HighLimit);
                bitCount = 16;
            }
            else if (pt == PropertyType.Enumerated4)
            {
                lowMask = ReadLongAttribute(obj, alid, WeldSeqState.Idle, Property.LowLimit);
                hiMask = ReadLongAttribute(obj, alid, WeldSeqState.Idle, Property.HighLimit);
                bitCount = 32;
            }

            // The LowLimit property holds a bitmap of valid indices 0 to bitCount-1, and HighLimit
            // holds the next bitCount indices. For example, with Enumerated1, if HighLimit bit 2
            // is set, that is index 10.
            for (int i = 0; i < bitCount; i++)
                if ((lowMask & (1 << i)) != 0)
                    enums.Add(new AttributeEnumeration(i, ReadAttributeEnumeration(obj, alid, i)));
            for (int i = 0; i < bitCount; i++)
                if ((hiMask & (1 << i)) != 0)
                    enums.Add(new AttributeEnumeration(i + bitCount, ReadAttributeEnumeration(obj, alid, i + bitCount)));

            return enums;
        }

        /// <summary>Reads and returns one byte at the specified address (as a byte)</summary>
        public byte ReadMemoryByte(int obj, uint address) { return ReadMemorySimple(obj, address, sizeof(byte), Constants.AL_PASSWORD)[0]; }

        /// <summary>Reads and returns one word at the specified address (as a ushort)</summary>
        public ushort ReadMemoryWord(int obj, uint address) { return Functions.conv_endian(BitConverter.ToUInt16(ReadMemorySimple(obj, address, sizeof(ushort), Constants.AL_PASSWORD), 0)); }

        /// <summary>Reads and returns one long at the specified address (as a uint)</summary>
        public uint ReadMemoryLong(int obj, uint address) { return Functions.conv_endian(BitConverter.ToUInt32(ReadMemorySimple(obj, address, sizeof(uint), Constants.AL_PASSWORD), 0)); }

        /// <summary>Reads numBytes from the specified address</summary>
        public byte[] ReadMemory(int obj, uint address, uint numBytes)
        {
            byte[] ret = new byte[numBytes];
            int i = 0;
            int pcnt = 0;
            while (i < numBytes)
            {
                // 252 bytes is the most a single ReadMemory action returns.
                uint bytesToRead = 252;
                if (bytesToRead > numBytes - i) bytesToRead = (uint)(numBytes - i);
                byte[] curBytes = ReadMemorySimple(obj, (uint)(address + i), bytesToRead, Constants.AL_PASSWORD);
                // The copy is limited by the space left in ret, so a reply longer than asked for
                // cannot overflow it. i advances by the bytes actually returned.
                Array.Copy(curBytes, 0, ret, (long)i, (curBytes.Length > numBytes - i ? numBytes - i : curBytes.Length));
                i += curBytes.Length;
                // Progress is reported only on every eighth block, starting with the first, and
                // returning false cancels with UserCancelled.
                if ((pcnt++ % 8) == 0)// drastically slows down communications when called for each pcnt 
                {
                    if (OnReadMemoryProgress != null && !OnReadMemoryProgress((((double)i) / numBytes) * 100))
                        throw new ServerException(ServerError.UserCancelled);
                }
                
            }
            return ret;
        }

        /// <summary>Use ONLY for memory of size 252 or less!  
        /// Reads numBytes from the specified address</summary>
        public byte[] ReadMemorySimple(
			int obj, uint address, uint numBytes, uint password)
        {
            // The request layout is a 2-byte count, then a 4-byte address, then a 4-byte password,
            // all in the byte order produced by conv_endian.
            byte[] outBytes = new byte[10];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)numBytes)), 0, outBytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(address)), 0, outBytes, 2, 4);            
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(password)), 0, outBytes, 6, 4);

            byte[] inBytes = Action(obj, Actions.General.ReadMemory, outBytes);
            // The reply starts with its own 2-byte length, and that length, not numBytes, decides
            // how many bytes are returned.
            ushort len = Functions.conv_endian(BitConverter.ToUInt16(inBytes, 0));
            byte[] ret = new byte[len];
            Array.Copy(inBytes, 2, ret, 0, len);
            
            return ret;
        }

        public void WriteMemoryByte(int obj, uint address, byte value)
        {
            // The layout is a 2-byte record count of 1, a 2-byte data width (1, 2 or 4), a 4-byte
            // address, then the value from byte 8. The 12-byte buffer leaves room for the widest
            // value.
            byte[] actionPayload = new byte[12];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)1)), 0, actionPayload, 0, 2);
            actionPayload[2] = 0;
            actionPayload[3] = 1;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(address)), 0, actionPayload, 4, 4);
            actionPayload[8] = value;
            Action(obj, Actions.General.WriteMemory, actionPayload);
        }

        public void WriteMemoryShort(int obj, uint address, ushort value)
        {
            byte[] actionPayload = new byte[12];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)1)), 0, actionPayload, 0, 2);
            actionPayload[2] = 0;
            actionPayload[3] = 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(address)), 0, actionPayload, 4, 4);
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(value)), 0, actionPayload, 8, 2);
            Action(obj, Actions.General.WriteMemory, actionPayload);
        }

        public void WriteMemoryLong(int obj, uint address, uint value)
        {
            byte[] actionPayload = new byte[12];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)1)), 0, actionPayload, 0, 2);
            actionPayload[2] = 0;
            actionPayload[3] = 4;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(address)), 0, actionPayload, 4, 4);
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(value)), 0, actionPayload, 8, 4);
            Action(obj, Actions.General.WriteMemory, actionPayload);
        }
		#endregion // attributes

		#region discovery
        /// <summary>
        /// Searches the embedded object given for all its attributes and returns a list of the appropriate alid's
        /// </summary>
        /// 
        /// <param name="obj">the embedded object you want to serch (i.e. the module that you want to find attributes for)</param>
        /// <returns></returns>
        public int[] SearchAttributes(int obj)
        {
            return SearchAttributes(obj, -1, -1, -1);
        }
        

        /// <summary>
        /// Searches the embedded object given with the specified attribute class, type and/or even/even for all its attributes and returns a list of the appropriate alid's
        /// </summary>
        /// 
        /// <param name="obj">the embedded object you want to serch (i.e. the module that you want to find attributes for)</param>
        /// <param name="attrClass">class of attributes to find</param> 
        /// <param name="attrType">type of attributes to find</param> 
        /// <param name="attrEE">whether attribute found is even or odd (this is for legacy support)</param> 
        /// <returns></returns>
        public int[] SearchAttributes(int obj, int attrClass, int attrType, int attrEE)
        {
            lock (this)
            {
                // The buffer covers every possible 16-bit alid, so sz can never run past it.
                int[] vals = new int[65536];
                ushort val = 0;
                int sz = 0;
                int read = 0;
                do
                {
                    byte[] outBytes = new byte[7];
                    // The search resumes at the alid given here. Each pass asks for up to 100
                    // results, as set in byte 6.
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian(val)), outBytes, 2);
                    outBytes[2] = 0;
                    // Bits 2, 1 and 0 of the flag byte tell the module which of class, type and EE
                    // to filter on. The value -1 leaves that filter off and sends 0.
                    if (attrClass != -1) outBytes[2] |= 0x04;
                    if (attrType != -1) outBytes[2] |= 0x02;
                    if (attrEE != -1) outBytes[2] |= 0x01;
                    outBytes[3] = (byte)(attrClass == -1 ? 0 : attrClass);
                    outBytes[4] = (byte)(attrType == -1 ? 0 : attrType);
                    outBytes[5] = (byte)(attrEE == -1 ? 0 : attrEE);
                    outBytes[6] = 100;
                    byte[] returnBytes = Action(obj, ArcLink.Actions.General.AttributeSearch, outBytes);
                    read = (returnBytes == null ? 0 : returnBytes.Length / 2);
                    for (int i = 0; i < read; i++)
                        vals[sz++] = Functions.conv_endian(BitConverter.ToUInt16(returnBytes, i * 2));
                    // Reaching alid 0xFFFF ends the search, because the next start value would
                    // wrap back to 0.
                    if (sz == 0 || vals[sz - 1] >= ushort.MaxValue) break;
                    // The next pass starts one past the last alid returned. The loop ends when a
                    // pass returns nothing.
                    val = (ushort)(vals[sz - 1] + 1);
                }
                while (read > 0);
                int[] r = new int[sz];
                Array.Copy(vals, r, sz);
                return r;
            }
        }		
        
        /// <summary>
        /// Searches all objects and returns a list of the appropriate embedded object numbers
        /// </summary>
        /// 
        /// <returns>the list of appropriate embedded object numbers</returns>
        public int[] SearchObjects() { return SearchObjects(0, ObjectClass.WeldSeq, false); }
        
        
        /// <summary>
        /// Searches all embedded objects of the specified classID to the device given
        /// </summary>
        /// 
        /// <param name="objClass">class of object to find</param>
        /// <returns>the list of appropriate embedded object numbers</returns>
        public int[] SearchObjects(int startObj, ObjectClass objClass) { return SearchObjects(startObj, objClass, true); }
        
        /// <summary>
        /// Searches all embedded objects using the option to either care or not care about the classID if specified.
        /// </summary>
        /// 
        /// <param name="care">whether to care about the objectClass</param>
        /// <param name="objClass">class of object to find, only heeded if care parameter is true</param>
        /// <returns>the list of appropriate embedded object numbers</returns>
        public int[] SearchObjects(int startObj, ObjectClass objClass, bool care)
        {
            int[] vals = null;

            lock (this)
            {
                try
                {
                    byte[] outBytes = new byte[8];
                    // Bit 2 asks the module to filter by class. Without it, objClass is sent but
                    // ignored.
                    outBytes[0] = 0;
                    if (care) outBytes[0] |= 0x04;
                    outBytes[1] = 0;
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)objClass)), 0, outBytes, 2, 2);
                    outBytes[4] = 0;
                    outBytes[5] = 0;
                    // Up to 254 objects are requested, starting at startObj.
                    outBytes[6] = 254;
                    outBytes[7] = (byte)startObj;
                    byte[] inBytes = Action(0, ArcLink.Actions.General.ConfigSearch, outBytes);
                    // An empty reply drops through to the counting fallback below, the same as an
                    // ArcLink error.
                    if (inBytes.Length != 0)
                    {
                        vals = new int[inBytes.Length];
                        Array.Copy(inBytes, vals, inBytes.Length);
                        return vals;
                    }
                }
                catch (ArcLinkError)
                {
                }

                //some old firmware don't support config search so manually go through the modules and return a list
                //     of how many modules are on the ARTs chain.  This assumes that modules are 0.....n and contiguous.
                int numModules = ReadByteAttribute(0, Attributes.General.NumEmbeddedObjects, true);
                vals = new int[numModules];
                for (int i = 0; i < numModules; i++)
                    vals[i] = i;
            }

            return vals;
        }



        /// <summary>
        /// Searches from embedded object 0 (the master module usually) 
        /// to the device given for the first embedded object with the specified classID
        /// </summary>
        /// 
        /// <param name="objClass">class of object to find</param>
        /// <returns>the embedded object number of the first object found with objClass</returns>
        public int SearchForObject(ObjectClass objClass) { return SearchForObject(0, objClass); }
        
        /// <summary>
        /// Searches for the first embedded object with the specified classID or greater to the device given
        /// </summary>
        /// 
        /// <param name="objClass">class of object to find</param>
        /// <returns>the embedded object number of the first object found with objClass</returns>
        public int SearchForObject(int startObj, ObjectClass objClass) { return SearchObjects(startObj, objClass, true)[0]; }
        #endregion // discovery

        #region hardware related utility functions and stuff
        /// <summary>
        /// Detects the architecture of the given module
        /// </summary>
        /// 
        /// <param name="wcObj">the module to check the architecture of</param>
        /// <returns>the architecture of the given module</returns>
        public ArcLink.PowerWaveArchitecture GetArchitecture(int wcObj)
        {
            // Architecture is worked out by probing. If TrimmerIFeedHigh exists, the machine is
            // G4800, otherwise it is taken to be L11088.
            PowerWaveArchitecture ret = PowerWaveArchitecture.L11088;

            try
            {
                ReadByteAttribute(wcObj, Attributes.WeldController.TrimmerIFeedHigh);
                ret = PowerWaveArchitecture.G4800;
            }
            catch (ArcLinkError e) { }

            return ret;
        }

        /// <summary>
        /// Detects the architecture of the current bootstrapped power source.
        /// </summary>
        /// <param name="wsObj">the module to check the architecture of</param>
        /// <returns>the architecture of the power source</returns>
        public ArcLink.PowerWaveArchitecture GetArchitecturewhileInBootstrap(int wsObj)
        {
            PowerWaveArchitecture ret = PowerWaveArchitecture.L11088;            
            uint address = 0;
            uint size = 0;

            try
            {
                // If a WeldSetUser section is present in the flash directory, the machine is
                // G4800. GetFirmwareAddress does not throw when it is missing (and the default
                // tables have no WeldSetUser), so the size found decides.
                GetFirmwareAddress(wsObj, FirmwareFileType.WeldSetUser, ref address, ref size);
                if (size != 0)
                    ret = PowerWaveArchitecture.G4800;
            }
            catch (ArcLinkError e) 
            { 
                //if we could not find the weld set file descriptor in *600 range, then L11088. 
                ret = PowerWaveArchitecture.L11088;                
            }
            return ret;
        }

        /// <summary>
        /// Sees if the weld controller object has the weldDev support for advanced weldmode functionality.
        /// </summary>
        /// <param name="objWC">The weld controler. (Typically 1)</param>
        /// <returns>True if the WC supports it.  Power Waves Primarily</returns>
        public bool HasWeldDevVersionSupport(int objWC)
        {
            bool ret = false;
            try
            {
                ReadLongAttribute(objWC, ArcLink.Attributes.WeldController.WeldDevVersion);
                ret = true;
            }
            catch (ArcLinkError e) { } // Do nothing.  If the Attribute does not exist, there is no weldDev support

            return ret;
        }


        /// <summary>
        /// Determines the module's calibration type
        /// </summary>
        /// 
        /// <param name="wcObj">the embedded object number of a weld controller</param>
        /// <returns>the calibration type of the module being queried</returns>
        public ArcLink.CalibrationType GetCalibrationType(int wcObj)
        {
            // The probes run in a fixed order and the first attribute that reads successfully
            // decides the calibration type, so changing the order can change the result.
            try
            {
                ReadByteAttribute(wcObj, ArcLink.Attributes.WeldController.TrimmerIFeedHigh);
                return CalibrationType.G4800;
            }
            catch (ArcLinkError e) { }
            catch (ServerException e) { }
            catch (Exception e) { }

            try
            {
                ReadShortAttribute(wcObj, ArcLink.Attributes.WeldController.CurrentFeedbackAdj);
                return CalibrationType.L11088;
            }
            catch (ArcLinkError e) { }
            catch (ServerException e) { }
            catch (Exception e) { }

            try
            {
                ReadShortAttribute(wcObj, ArcLink.Attributes.WeldController.SBDigitalPotAB4Saved);
                return CalibrationType.EngineDrive;
            }
            catch (ArcLinkError e) { }
            catch (ServerException e) { }
            catch (Exception e) { }

            try
            {
                if (ReadStringAttribute(wcObj, ArcLink.Attributes.General.HardwareRev).Contains("G8951"))
                    return CalibrationType.G8951;
            }
            catch (ArcLinkError e) { }
            catch (ServerException e) { }
            catch (Exception e) { }
            

            return CalibrationType.Unknown;
        }
        #endregion

        #region bootstrap
        /// <summary>
        /// Determines if the module is currently bootstrapped
        /// </summary>
        /// 
        /// <param name="obj">the module to query</param>
        /// <returns>true if the module is bootstrapped, else false</returns>
        public bool IsModuleBootstrapped(int obj)
        {
            return IsModuleBootstrapped(ref obj, ArcLink.Attributes.General.Bootstrap);
        }

        /// <summary>
        /// Determines if the module is currently bootstrapped
        /// </summary>
        /// 
        /// <param name="obj">the module to query (this is an out param and is set if necessary to the true module that responds)</param>
        /// <param name="bootstrapAttrID">the alid for the bootstrap attribute (used for altering between normal and true bootstrap)</param>
        /// <returns>true if the module is bootstrapped, else false</returns>
        private bool IsModuleBootstrapped(ref int obj, object bootstrapAttrID)
        {
            return ReadBooleanAttribute(obj, bootstrapAttrID);
        }

        /// <summary>
        /// Sends the module a bootstrap command
        /// </summary>
        /// 
        /// <param name="obj">the module to set bootstrap mode on</param>
        /// <param name="bootstrap">the bootstrap flag (true to enter bootstrap; false to exit bootstrap)</param>
        /// <param name="usercancelallowed">If is true, then the user can click cancel to stop the bootstrap process.</param>
        public void ModuleBootstrap(ref int obj, bool bootstrap, bool usercancelallowed = false, string usercancelmessage = null, int msDelay = 15000, bool waitForBoot = true)
        {
            ModuleBootstrap(ref obj, bootstrap, ArcLink.Attributes.General.Bootstrap, usercancelallowed, usercancelmessage, msDelay, waitForBoot);
        }

        /// <summary>
        /// Sends the module a special, internal "true" bootstrap command.  For use ONLY with PFC module
        /// (for bootstrapping the ARTs connected to it to download firmware).
        /// </summary>
        /// 
        /// <param name="obj">the module to set true bootstrap mode on</param>
        /// <param name="bootstrap">the bootstrap flag (true to enter bootstrap; false to exit bootstrap)</param>
        public void ModuleBootstrapPFC(ref int obj, bool bootstrap, bool usercancelallowed = false, string usercancelmessage = null)
        {
            ModuleBootstrap(ref obj, bootstrap, ArcLink.Attributes.PFC.TrueBootstrap, usercancelallowed, usercancelmessage);
        }

        private void ModuleBootstrap(ref int obj, bool bootstrap, object bootstrapAttrID, bool usercancelallowed = false, string usercancelmessage = null, int msDelay = 15000, bool waitForBoot = true)
        {
            // The silicon serial number is read before the bootstrap, so the module can be found
            // again afterwards, since its object number can change.
            ushort ssn = ReadShortAttribute(obj, ArcLink.Attributes.General.SiliconSerialNum, true);
            
            //
            // first query this object to see if it is currently in bootstrap
            //
            if (bootstrap != ReadBooleanAttribute(obj, bootstrapAttrID))
            {
                try
                {
                    // The write may fail because the module resets while it answers, so any
                    // exception is ignored and recovery decides whether the change worked.
                    WriteBooleanAttribute(obj, bootstrapAttrID, bootstrap);
                }
                catch { }

				// The delay applies only when entering bootstrap. Leaving bootstrap goes straight
				// to recovery.
				if(bootstrap)
					Thread.Sleep(msDelay);

                // With waitForBoot false, the method returns straight after the write, and obj is
                // not updated to the module's new number.
                if (!waitForBoot)
                    return;

                RecoverAfterBootstrap(bootstrap, bootstrapAttrID, ssn, usercancelallowed, usercancelmessage);

                // A second search by serial number sets obj to the module's current object number.
                // If no match is found, obj keeps its old value and no error is raised.
                int[] modules = SearchObjects();
                for (int i = 0; i < modules.Length; i++)
                {
                    ushort sn = ReadShortAttribute(modules[i], ArcLink.Attributes.General.SiliconSerialNum, true);
                    if (ssn == sn)
                    {
                        obj = modules[i];                        
                        return;
                    }
                }
            }

        }


        /// <summary>
        /// Will time out after 15 or 60 seconds based on configuration of the system.  
        /// </summary>
        private void RecoverAfterBootstrap(bool bootstrap, object bootstrapAttrID, ushort ssn, bool userCancelAllowed = false, string userCancelMessage = null, bool changeState = true)
        {
            // idx stays -1 until a module with the saved serial number is seen again. Only that
            // case ends with TimedOut.
            int idx = -1;
            int start = Environment.TickCount;
            // The user-prompt threshold is 15 s on network links and 60 s on serial, measured from
            // start. start is reset whenever progress is made or the user chooses to continue.
            int normalTimeoutms = 15000; //System is typically 5 seconds,  but just to be safe!
            if (IsSerial)
                normalTimeoutms = 60000;

            // There are at most seven attempts, each one sleeping 3 s on network links or 7 s on
            // serial. That is roughly 21 to 49 s before the prompt or the loop ends.
            for (int i = 0; i < 7; i++)
            {

                try
                {
                    //if it is taking this long... let the user abort the process
                    if (((Environment.TickCount - start) > normalTimeoutms) && userCancelAllowed)
                    {
                        string prompt = "Recovering from bootstrap. Failed to bring the power source on-line. Try Again?";
                        if (!string.IsNullOrEmpty(userCancelMessage))
                            prompt = userCancelMessage;

                        if (this.UserConfirmingPrompt(prompt))
                        {
                            //Keep on trying...
                            start = Environment.TickCount;
                            //cannot have other retries go past this without a USERCANCEL!
                            if (i < 7)
                                i = 7;
                        }
                        else
                            throw new ServerException(ServerError.UserCancelled);
                    }

                    // The module must restart and come back on the link before the serial-number
                    // search can find it.
                    Thread.Sleep(IsSerial ? 7000 : 3000);

                    // This clears the attribute cache, because cached types and values from before
                    // the reset may no longer hold.
                    ResetConnection();

                    int[] modules = SearchObjects();

                    for (int j = 0; j < modules.Length; j++)
                    {
                        ushort sn = ReadShortAttribute(modules[j], ArcLink.Attributes.General.SiliconSerialNum, true);
                        if (ssn == sn)
                        {
                            idx = modules[j];
                            break;
                        }
                    }

                    // If the module has not reappeared yet, the loop waits and searches again.
                    if (idx == -1)
                        continue;

                    // The module is back but in the wrong bootstrap state, so the write is sent
                    // again and the loop checks again on the next pass.
                    if (bootstrap != ReadBooleanAttribute(idx, bootstrapAttrID))
                    {
                        // When changeState is false, as in WaitForProgramming, the state is never
                        // written. The loop only waits, for up to seven passes.
                        if (changeState) //if going out of boot, but module goes ack into bootstrap without updating silicon
                        {
                            try { WriteBooleanAttribute(idx, bootstrapAttrID, bootstrap); }
                            catch (ArcLinkError e)
                            {
                                // From the fourth pass onward, an ArcLink error on the write ends
                                // recovery as it stands, so a module that refuses the new state
                                // does not keep the loop going.
                                if (i > 2) //this is to break out if we have an outdated module that never goes out of boot
                                { break; }
                            }
                            catch (ServerException e) { continue; }

                            // Once the write is accepted, the prompt timer starts over, giving the
                            // module a full normal timeout to come back.
                            start = Environment.TickCount; //Give it another shot at reconnecting within the normal timeout range.
                        }
                        continue;
                    }
                    break;                    
                }
                catch (ServerException e) 
                {
                    // A user cancel must reach the caller. Every other server error only uses up
                    // one attempt.
                    if (e.error == ServerError.UserCancelled)
                        throw e;
                    else
                        continue;
                }
                catch { continue; }
            }
            // Recovery fails only when the module was never found again. If it was found but is
            // still in the wrong bootstrap state, the method returns without an error.
            if (idx == -1)
                throw new ServerException(ServerError.TimedOut);
        }

        /// <summary>
        /// Sends a bootstrap burst to all power sources from all non-CAN power sources on the system.
        /// (microDac and ART).
        /// If a CAN is connected to a powersource (wire feeder or expansion cntrl) you will need to
        /// disconnect from your current power source and connect directly to the other
        /// power source in CAN mode to send the bootstrap comand to that list of objects.  Multiple
        /// CAN power sources are not supported (at this time) in terms or being able to send bootstrap 
        /// burst commands.
        /// </summary>
        /// <param name="bootstrapVal"> The value to set the bootstrap attribute to, usually TRUE or FALSE </param>
        /// <returns>TRUE  if successful / FALSE if fails</returns>
        public bool SendBootstrapBurst(bool bootstrapVal)
        {
            return SendBootstrapBurst(bootstrapVal, null);
        }

        /// <summary>
        /// Sends a bootstrap burst to all power sources from all non-CAN power sources on the system.
        /// (microDac and ART).
        /// If a CAN is connected to a powersource (wire feeder or expansion cntrl) you will need to
        /// disconnect from your current power source and connect directly to the other
        /// power source in CAN mode to send the bootstrap comand to that list of objects.  Multiple
        /// CAN power sources are not supported (at this time) in terms or being able to send bootstrap 
        /// burst commands.
        /// </summary>
        /// <param name="bootstrapVal"> The value to set the bootstrap attribute to, usually TRUE or FALSE </param>
        /// <param name="excludedModules"> List the objects to exclude. </param>
        /// <returns>TRUE  if successful / FALSE if fails</returns>
        public async Task<bool> SendBootstrapBurstAsync(bool bootstrapVal, List<int> excludedModules)
        {
            return await Task.Run(() => SendBootstrapBurst(bootstrapVal, excludedModules));
        }

        /// <summary>
        /// Sends a bootstrap burst to all power sources from all non-CAN power sources on the system.
        /// (microDac and ART).
        /// If a CAN is connected to a powersource (wire feeder or expansion cntrl) you will need to
        /// disconnect from your current power source and connect directly to the other
        /// power source in CAN mode to send the bootstrap comand to that list of objects.  Multiple
        /// CAN power sources are not supported (at this time) in terms or being able to send bootstrap 
        /// burst commands.
        /// </summary>
        /// <param name="bootstrapVal"> The value to set the bootstrap attribute to, usually TRUE or FALSE </param>
        /// <param name="excludedModules"> List the objects to exclude. </param>
        /// <returns>TRUE  if successful / FALSE if fails</returns>
        public bool SendBootstrapBurst(bool bootstrapVal, List<int> excludedModules)
        {
            const int maxModules = 255;
            int numObjects = maxModules;
            int[] objClasses = new int[maxModules];
            int[] objInstances = new int[maxModules];
            long[] objectUID = new long[maxModules];
            System.Collections.Generic.List<int> objectsToBootstrap = new System.Collections.Generic.List<int>();
            //  Masterbank is always 0
            int masterObj = 0;
            int connectedEnetObject = 0;

            // A burst is refused over a serial link that is currently connected.
            if (Connected && IsSerial)
                return false;

            if (!RetrieveMappedObjects(ref objClasses, ref objInstances, ref objectUID, ref numObjects))
                return false;

            if (numObjects == 0)
                return false;



            // Disable the heart beat for disabled classes and non bootstrap
            for (int i = 0; i < numObjects; i++)
            {
                // Clearing bit 15 marks a disabled, non-bootstrap class as enabled in this local
                // copy only, and the copy is not passed on after this point. IsBootstrapClass
                // counts classes 0xF000 and above as bootstrap classes, and IsDisabledClass tests
                // bit 15 (0x8000).
                if (!IsBootstrapClass(objClasses[i]) && IsDisabledClass(objClasses[i]))
                    objClasses[i] &= 0x7FFF;
            }
            // Disable current masterObj heartbeat
            try { DisableHeartbeat(masterObj); }
            catch (Exception err) { return false; }


            // Build list of objects to bootstrap
            // Note i is 1 due to having a masterObj at 0, just skip that.
            if (BuildListOfObjectsToBootstrap(numObjects, objClasses, objectsToBootstrap, excludedModules, ref connectedEnetObject)==false)
                return false;


            //lower timeout and retry attempts to be faster
            int oldTimeout = this.Timeout;
            int oldRetries = this.Retries;
            // Setting Timeout to 0 is raised to the 10 ms floor by the Timeout setter. With no
            // retries, writes to modules that are resetting fail fast instead of blocking.
            this.Timeout = 0;
            this.Retries = 0;

            //  Sleep before sending burst command
            Thread.Sleep(1000);

            // Disable each individual object heart bear before sending the bootstrap
            foreach (int i in objectsToBootstrap)
            {
                try { DisableHeartbeat(i); }
                catch (Exception err) { this.Retries = oldRetries; this.Timeout = oldTimeout; return false; }
                // sleep 1 second between each module - before sending the burst message
                Thread.Sleep(1000);
            }

            // Send bootstrap message to each device
            foreach (int i in objectsToBootstrap)
            {
                // Each module may reset before it answers, so write failures are ignored.
                try { WriteBooleanAttribute(i, ArcLink.Attributes.General.Bootstrap, bootstrapVal); }
                catch (Exception err) { }

                // Sleep between the items so that we don't clobber uDac CAN comms
                Thread.Sleep(15);
            }

            // Send to the masterbank if it's not on the exclusion list
            if (excludedModules == null || !excludedModules.Contains(masterObj))
            {
                try { WriteBooleanAttribute(masterObj, ArcLink.Attributes.General.Bootstrap, bootstrapVal); }
                catch (Exception err) { }
            }

            //  Send Bootstrap to enet object the connection was made with last. This will IP conflict the network.
            if (connectedEnetObject != masterObj)
            {
                //  Give enough time for the other objects to buildup
                Thread.Sleep(15000);
                try { WriteBooleanAttribute(connectedEnetObject, ArcLink.Attributes.General.Bootstrap, bootstrapVal); }
                catch (Exception err) { }
            }

            //return timeouts to oldvalues.
            this.Retries = oldRetries;
            this.Timeout = oldTimeout;

            // Sleep to give the bootstrap for timer 1 second
            Thread.Sleep(1000);

            return true;
        }

        /// <summary>
        /// Builds the list of non-chained objects to send the bootstrap to, and finds the
        /// Ethernet object the connection was made with.
        /// </summary>
        /// <param name="numObjects"> Total number of objects to check </param>
        /// <param name="objClasses"> Array of object static classIDs </param>
        /// <param name="objectsToBootstrap"> Resulting list of objects to send the bootstrap to </param>
        /// <param name="excludedModules"> Objects to leave out </param>
        /// <param name="connectedEnetObject"> OUT param of the object that communications was last done with </param>
        private bool BuildListOfObjectsToBootstrap(int numObjects, int[] objClasses, List<int> objectsToBootstrap, List<int> excludedModules, ref int connectedEnetObject)
        {
            // build list of objects to bootstrap
            for (int i = 1; i < numObjects; i++)
            {
                // Any object with an EmbededObjectID more than 0 is a chained module
                // Don't include chained modules.  Send Bootstrap just to the main node
                int objID = -1;
                try { objID = ReadByteAttribute(i, ArcLink.Attributes.General.EmbeddedObjNum); }
                catch (ArcLinkError e) { return false; }
                catch (ServerException e) { return false; }
                catch (Exception e) { return false; }
                // A non-zero embedded object number marks a chained module, and bootstrapping only
                // its main node is enough. Any read failure here aborts the whole burst.
                if (objID <= 0)
                {
                    if (excludedModules == null || !excludedModules.Contains(i))
                    {
                        //see if our connection IP == this object.
                        System.Net.IPAddress ipAddress = null;
                        try
                        {
                            // An object that is not Ethernet, or whose IP address cannot be read,
                            // is always bootstrapped.
                            if (IsEthernetObject(i))
                                ipAddress = new System.Net.IPAddress(BitConverter.GetBytes((System.Net.IPAddress.NetworkToHostOrder((int)ReadLongAttribute(i, ArcLink.Attributes.Ethernet.IPAddress)))));
                            else
                            {
                                objectsToBootstrap.Add(i);
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            //This might not be an Enet object.
                            objectsToBootstrap.Add(i);
                            continue;
                        }

                        // The object whose primary or alternate IP address matches this
                        // connection's Address is held back, so the caller can bootstrap it last.
                        // Only the last such match is kept.
                        if (ipAddress.ToString() == this.Address || (GetAlternateIPAddress(i) == this.Address))
                        {
                            connectedEnetObject = i;
                        }
                        else
                        {
                            objectsToBootstrap.Add(i);
                        }
                    }
                }
            }

            return true;
        }
        #endregion

        #region most-all-objects
        /// <summary>Reads the attribute's low limit (as a string)</summary>
        public string ReadAttributeLowLimit(int obj, object alid, bool overrideGARSAREXCache) { return ReadAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.LowLimit, overrideGARSAREXCache); }
        /// <summary>Reads the attribute's low limit (as a string)</summary>
        public string ReadAttributeLowLimit(int obj, object alid) { return ReadAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.LowLimit, false); }

        /// <summary>Reads the attribute's high limit (as a string)</summary>
        public string ReadAttributeHighLimit(int obj, object alid, bool overrideGARSAREXCache) { return ReadAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.HighLimit, overrideGARSAREXCache); }
        /// <summary>Reads the attribute's high limit (as a string)</summary>
        public string ReadAttributeHighLimit(int obj, object alid) { return ReadAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.HighLimit, false); }

        /// <summary>Reads the attribute (as a string)</summary>
        public string ReadAttribute(int obj, object alid) { return ReadAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, false); }
        /// <summary>Reads the attribute (as a string)</summary>
        public string ReadAttribute(int obj, object alid, bool overrideGARSAREXCache) { return ReadAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, overrideGARSAREXCache); }
        /// <summary>Reads the attribute (as a string)</summary>
        public string ReadAttribute(int obj, object alid, WeldSeqState state) { return ReadAttribute(obj, Convert.ToInt32(alid), state, Property.Value, false); }

        

        /// <summary>Reads the attribute (as a string)</summary>
        public string ReadAttribute(int obj, int alid, WeldSeqState state, Property property, bool overrideGARSAREXCache = false)
        {
            // The attribute type decides the decoding, so every read costs a type lookup. That
            // lookup is cached per object and alid after the first read.
            PropertyType type = ReadAttributeType(obj, alid);
            string ret;
            if (type == PropertyType.Ascii)
                // it's an 'S'
                ret = ReadStringAttribute(obj, alid, state, property, overrideGARSAREXCache);
            else
                // it's a number
                ret = ReadNumberAttribute(obj, alid, state, property, type, overrideGARSAREXCache).ToString();
            return ret;
        }

        /// <summary>Reads the attribute (as a number)</summary>
        public double ReadNumberAttribute(int obj, object alid) { return ReadNumberAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, false); }
        /// <summary>Reads the attribute (as a number)</summary>
        public double ReadNumberAttribute(int obj, object alid, bool overrideGARSAREXCache) { return ReadNumberAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, overrideGARSAREXCache); }
        /// <summary>Reads the attribute (as a number)</summary>
        public double ReadNumberAttribute(int obj, object alid, WeldSeqState state) { return ReadNumberAttribute(obj, Convert.ToInt32(alid), state, Property.Value, false); }

        /// <summary>Reads the attribute (as a number)</summary>
        public double ReadNumberAttribute(int obj, int alid, WeldSeqState state, Property property, bool overrideGARSAREXCache = false)
        {
            PropertyType type = ReadAttributeType(obj, alid);
            return ReadNumberAttribute(obj, alid, state, property, type, overrideGARSAREXCache);
        }


       /// <summary>
       /// Reads a attribute as a number.
       /// </summary>        
       /// <param name="obj">the embedded object (e.g. module) to read from</param>
       /// <param name="alid">the already the type</param>
       /// <param name="state">the ArcLink State functionality is for ArcLink BootStrap module mode only.
       /// e.g. PFC_Trimmers::	If the PFC Module is in bootstrap, the PFC Module upon a read/write from GARSAREX Read/Write
       /// Screens, is forcing the weld source module into boot. So the weld source module state value will be ignored in terms of sending a
       /// state value of the weld mode to the weld source module. Weld mode of zero forces the weld source module into boot based on the alid requested to read/write.</param>
       /// <param name="property">the ArcLink Property functionality is for ArcLink BootStrap module mode only.</param>
       /// <return>double </return>
        public double ReadNumberAttribute(int obj, int alid, WeldSeqState state, Property property, PropertyType type, bool overrideGARSAREXCache = false)
        {
            int dec = 0;
            // Only integer types are scaled by their decimal places. If the decimal property is
            // missing, dec stays 0, which means no scaling.
            if (type == PropertyType.Unsigned1 || type == PropertyType.Unsigned2 || type == PropertyType.Unsigned4 || 
                    type == PropertyType.Signed1 || type == PropertyType.Signed2 || type == PropertyType.Signed4)
            {
                try { dec = ReadAttributeDecimal(obj, alid); }
                catch (ArcLinkError e) { }
            }

            switch (type)
            {
                case PropertyType.Enumerated1:
                case PropertyType.Bitmap1:
                    return ReadByteAttribute(obj, alid, state, property, overrideGARSAREXCache);

				case PropertyType.Enumerated2:
                case PropertyType.Bitmap2:
                    return ReadShortAttribute(obj, alid, state, property, overrideGARSAREXCache);

				case PropertyType.Enumerated4:
                case PropertyType.Bitmap4:
                    return ReadLongAttribute(obj, alid, state, property, overrideGARSAREXCache);

				case PropertyType.Boolean:
                    return ReadBooleanAttribute(obj, alid, state, property, overrideGARSAREXCache) ? 1 : 0;

				case PropertyType.Float:
                    return ReadFloatAttribute(obj, alid, state, property, overrideGARSAREXCache);

				case PropertyType.Unsigned1:
                    // For example, a raw value of 1234 with dec = 2 reads as 12.34.
                    return ReadByteAttribute(obj, alid, state, property, overrideGARSAREXCache) / Functions.powersOfTen[dec];

				case PropertyType.Unsigned2:
                    return ReadShortAttribute(obj, alid, state, property, overrideGARSAREXCache) / Functions.powersOfTen[dec];

				case PropertyType.Unsigned4:
                    return ReadLongAttribute(obj, alid, state, property, overrideGARSAREXCache) / Functions.powersOfTen[dec];

				case PropertyType.Signed1:
                    // The signed types are reinterpreted at their own width before scaling, so
                    // 0xFF reads as -1, not 255.
                    return ((sbyte)ReadByteAttribute(obj, alid, state, property, overrideGARSAREXCache)) / Functions.powersOfTen[dec];

				case PropertyType.Signed2:
                    return ((short)ReadShortAttribute(obj, alid, state, property, overrideGARSAREXCache)) / Functions.powersOfTen[dec];

				case PropertyType.Signed4:
                    return ((int)ReadLongAttribute(obj, alid, state, property, overrideGARSAREXCache)) / Functions.powersOfTen[dec];

                default:
                    throw new ServerException(ServerError.Unknown);
            }
        }

        /// <summary>Reads the attribute (as a string)</summary>
        public string ReadStringAttribute(int obj, object alid) { return ReadStringAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, false); }
        /// <summary>Reads the attribute (as a string)</summary>
        public string ReadStringAttribute(int obj, object alid, bool overrideGARSAREXCache) { return ReadStringAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, overrideGARSAREXCache); }
        /// <summary>Reads the attribute (as a string)</summary>
        public string ReadStringAttribute(int obj, object alid, WeldSeqState state) { return ReadStringAttribute(obj, Convert.ToInt32(alid), state, Property.Value, false); }

        /// <summary>Reads the attribute (as a string)</summary>
        public string ReadStringAttribute(int obj, int alid, WeldSeqState state, Property property, bool overrideGARSAREXCache = false)
        {
            string ret = "";
            byte[] b = ReadAttributeBytes(obj, (ushort)alid, property, state, overrideGARSAREXCache);
            ret = Encoding.ASCII.GetString(b);
            // The string is cut at the first NUL, and anything after it is dropped.
            int i = ret.IndexOf('\0');
            if (i >= 0)
                ret = ret.Substring(0, i);
            return ret;
        }

        /// <summary>Reads the attribute (as a string)</summary>
        public string ReadStringAttribute(int obj, int alid, WeldSeqState state, Property property, Encoding encoding, bool overrideGARSAREXCache = false)
        {
            string ret = "";
            byte[] b = ReadAttributeBytes(obj, (ushort)alid, property, state, overrideGARSAREXCache);
            ret = encoding.GetString(b);
            int i = ret.IndexOf('\0');
            if (i >= 0)
                ret = ret.Substring(0, i);
            return ret;
        }

        /// <summary>Reads the attribute (as a bool)</summary>
        public bool ReadBooleanAttribute(int obj, object alid) { return ReadBooleanAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, false); }
        /// <summary>Reads the attribute (as a bool)</summary>
        public bool ReadBooleanAttribute(int obj, object alid, bool overrideGARSAREXCache) { return ReadBooleanAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, overrideGARSAREXCache); }
        /// <summary>Reads the attribute (as a bool)</summary>
        public bool ReadBooleanAttribute(int obj, object alid, WeldSeqState state) { return ReadBooleanAttribute(obj, Convert.ToInt32(alid), state, Property.Value, false); }

        /// <summary>Reads the attribute (as a bool)</summary>
        public bool ReadBooleanAttribute(int obj, int alid, WeldSeqState state, Property property, bool overrideGARSAREXCache = false)
        {
            // Any non-zero byte counts as true.
            return ReadByteAttribute(obj, alid, state, property, overrideGARSAREXCache) == 0 ? false : true;
        }

        /// <summary>Reads the attribute (as a byte)</summary>
        public byte ReadByteAttribute(int obj, object alid) { return ReadByteAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, false); }
        /// <summary>Reads the attribute (as a byte)</summary>
        public byte ReadByteAttribute(int obj, object alid, bool overrideGARSAREXCache) { return ReadByteAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, overrideGARSAREXCache); }
        /// <summary>Reads the attribute (as a byte)</summary>
        public byte ReadByteAttribute(int obj, object alid, WeldSeqState state) { return ReadByteAttribute(obj, Convert.ToInt32(alid), state, Property.Value, false); }

        /// <summary>Reads the attribute (as a byte)</summary>
        public byte ReadByteAttribute(int obj, int alid, WeldSeqState state, Property property, bool overrideGARSAREXCache = false)
        {
            return ReadAttributeBytes(obj, (ushort)alid, property, state, overrideGARSAREXCache)[0];
        }

        /// <summary>Reads the attribute (as a ushort)</summary>
        public ushort ReadShortAttribute(int obj, object alid) { return ReadShortAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, false); }
        /// <summary>Reads the attribute (as a ushort)</summary>
        public ushort ReadShortAttribute(int obj, object alid, bool overrideGARSAREXCache) { return ReadShortAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, overrideGARSAREXCache); }
        /// <summary>Reads the attribute (as a ushort)</summary>
        public ushort ReadShortAttribute(int obj, object alid, WeldSeqState state) { return ReadShortAttribute(obj, Convert.ToInt32(alid), state, Property.Value, false); }

        /// <summary>Reads the attribute (as a ushort)</summary>
        public ushort ReadShortAttribute(int obj, int alid, WeldSeqState state, Property property, bool overrideGARSAREXCache = false)
        {
            return Functions.conv_endian(BitConverter.ToUInt16(ReadAttributeBytes(obj, (ushort)alid, property, state, overrideGARSAREXCache), 0));
        }

        /// <summary>Reads the attribute (as a uint)</summary>
        public uint ReadLongAttribute(int obj, object alid) { return ReadLongAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, false); }
        /// <summary>Reads the attribute (as a uint)</summary>
        public uint ReadLongAttribute(int obj, object alid, bool overrideGARSAREXCache) { return ReadLongAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, overrideGARSAREXCache); }
        /// <summary>Reads the attribute (as a uint)</summary>
        public uint ReadLongAttribute(int obj, object alid, WeldSeqState state) { return ReadLongAttribute(obj, Convert.ToInt32(alid), state, Property.Value, false); }

        /// <summary>Reads the attribute (as a uint)</summary>
        public uint ReadLongAttribute(int obj, int alid, WeldSeqState state, Property property, bool overrideGARSAREXCache = false)
        {
            return Functions.conv_endian(BitConverter.ToUInt32(ReadAttributeBytes(obj, (ushort)alid, property, state, overrideGARSAREXCache), 0));
        }

        /// <summary>Reads the attribute (as a float)</summary>
        public float ReadFloatAttribute(int obj, object alid) { return ReadFloatAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, false); }
        /// <summary>Reads the attribute (as a float)</summary>
        public float ReadFloatAttribute(int obj, object alid, bool overrideGARSAREXCache) { return ReadFloatAttribute(obj, Convert.ToInt32(alid), WeldSeqState.Idle, Property.Value, overrideGARSAREXCache); }
        /// <summary>Reads the attribute (as a float)</summary>
        public float ReadFloatAttribute(int obj, object alid, WeldSeqState state) { return ReadFloatAttribute(obj, Convert.ToInt32(alid), state, Property.Value, false); }

        /// <summary>Reads the attribute (as a float)</summary>
        public float ReadFloatAttribute(int obj, int alid, WeldSeqState state, Property property, bool overrideGARSAREXCache = false)
        {
            // funny because the bytes sent over are already swapped versions of the original floats
            byte[] b = ReadAttributeBytes(obj, (ushort)alid, property, state, overrideGARSAREXCache);
            Functions.conv_endian(b, 4);
            return BitConverter.ToSingle(b, 0);
        }


        public string ReadAttributeName(int obj, object alid, bool overrideGARSAREXCache = false)
        {
            int alID = Convert.ToInt32(alid);
            CachedAttribute ca = null;

            // The cache is checked only when the override is off. A forced read still updates the
            // cached entry afterwards.
            if (!overrideGARSAREXCache)
                lock (attributeCacheSyncRoot)
                {
                    ca = attributeCache.Find(delegate(CachedAttribute c) { return (c.obj == obj && c.alid == alID); });
                    if (ca != null)
                        if (ca.haveName)
                            return ca.attrName;
                }

            // The network read happens outside the cache lock, so two threads missing at the same
            // time can both add an entry for the same obj and alid.
            byte[] b = ReadAttributeBytes(obj, (ushort)alID, Property.Name, WeldSeqState.Idle, overrideGARSAREXCache);

            lock (attributeCacheSyncRoot)
            {
                if (ca == null)
                {
                    ca = new CachedAttribute(obj, alID);
                    attributeCache.Add(ca);
                }
                ca.haveName = true;
                ca.attrName = Encoding.ASCII.GetString(b);
                int i = ca.attrName.IndexOf('\0');
                if (i >= 0)
                    ca.attrName = ca.attrName.Substring(0, i);

                return ca.attrName;
            }
        }

        public PropertyType ReadAttributeType(int obj, object alid, bool overrideGARSAREXCache = false)
        {
            int alID = Convert.ToInt32(alid);
            CachedAttribute ca = null;

            if (!overrideGARSAREXCache)
                lock (attributeCacheSyncRoot)
                {
                    ca = attributeCache.Find(delegate(CachedAttribute c) { return (c.obj == obj && c.alid == alID); });
                    if (ca != null)
                        if (ca.haveType)
                            return ca.attrType;
                }

            byte[] b = ReadAttributeBytes(obj, (ushort)alID, Property.Type, WeldSeqState.Idle, overrideGARSAREXCache);

            lock (attributeCacheSyncRoot)
            {
                if (ca == null)
                {
                    ca = new CachedAttribute(obj, alID);
                    attributeCache.Add(ca);
                }
                ca.haveType = true;
                ca.attrType = (PropertyType)b[0];

                return ca.attrType;
            }
        }

        public AttributeClass ReadAttributeClass(int obj, object alid, bool overrideGARSAREXCache = false)
        {
            int alID = Convert.ToInt32(alid);
            CachedAttribute ca = null;

            if (!overrideGARSAREXCache)
                lock (attributeCacheSyncRoot)
                {
                    ca = attributeCache.Find(delegate(CachedAttribute c) { return (c.obj == obj && c.alid == alID); });
                    if (ca != null)
                        if (ca.haveClass)
                            return ca.attrClass;
                }
            
            byte[] b = ReadAttributeBytes(obj, (ushort)alID, Property.Class, WeldSeqState.Idle, overrideGARSAREXCache);
            
            lock (attributeCacheSyncRoot)
            {
                if (ca == null)
                {
                    ca = new CachedAttribute(obj, alID);
                    attributeCache.Add(ca);
                }
                ca.haveClass = true;
                ca.attrClass = (AttributeClass)b[0];

                return ca.attrClass;
            }
        }

        public int ReadAttributeDecimal(int obj, object alid, bool overrideGARSAREXCache = false)
        {
            int alID = Convert.ToInt32(alid);

            // Decimal places are never cached, so every scaled read and write makes a round trip
            // to fetch them.
            return ReadAttributeBytes(obj, (ushort)alID, Property.Decimal, WeldSeqState.Idle, overrideGARSAREXCache)[0];
        }

        public AttributeEE ReadAttributeEE(int obj, object alid, bool overrideGARSAREXCache = false)
        {
            int alID = Convert.ToInt32(alid);
            CachedAttribute ca = null;

            if (!overrideGARSAREXCache)
                lock (attributeCacheSyncRoot)
                {
                    ca = attributeCache.Find(delegate(CachedAttribute c) { return (c.obj == obj && c.alid == alID); });
                    if (ca != null)
                        if (ca.haveEE)
                            return ca.attrEE;
                }

            byte[] b = ReadAttributeBytes(obj, (ushort)alID, Property.EE, WeldSeqState.Idle, overrideGARSAREXCache);

            lock (attributeCacheSyncRoot)
            {
                if (ca == null)
                {
                    ca = new CachedAttribute(obj, alID);
                    attributeCache.Add(ca);
                }
                ca.haveEE = true;
                ca.attrEE = (AttributeEE)b[0];

                return ca.attrEE;
            }
        }

        public Units ReadAttributeUnits(int obj, object alid, bool overrideGARSAREXCache = false)
        {
            int alID = Convert.ToInt32(alid);
            CachedAttribute ca = null;
            // Unlike the other lookups, an override read still finds the existing entry here, and
            // it is reused rather than duplicated.
            lock (attributeCacheSyncRoot)
            {
                ca = attributeCache.Find(delegate(CachedAttribute c) { return (c.obj == obj && c.alid == alID); });
                if (!overrideGARSAREXCache && ca != null)
                    if (ca.haveUnits)
                        return ca.attrUnits;
            }
            byte[] b = ReadAttributeBytes(obj, (ushort)alID, Property.Units, WeldSeqState.Idle, overrideGARSAREXCache);

            lock (attributeCacheSyncRoot)
            {
                if (ca == null)
                {
                    ca = new CachedAttribute(obj, alID);
                    attributeCache.Add(ca);
                }
                ca.haveUnits = true;
                ca.attrUnits = (Units)b[0];
                return ca.attrUnits;
            }
        }

        private byte[] ReadAttributeBytes(int obj, ushort alID, Property property, 
			WeldSeqState state, bool overrideGARSAREXCache = false)
        {
            // These counters are static, so they add up across every connection in the process,
            // and they are updated without a lock. The stopwatch restarts for each read.
            readHitCount++;
            readLapsTick.Restart();            
            // This object cache is separate from attributeCache. It is used only for alids the
            // object marks as cacheable, and it is dropped when the session ID changes or the
            // cache is turned off.
            GARSAREXGeneral cachedObject = CachedObjects != null ? CachedObjects.GetObject(obj) : null;
            if (!overrideGARSAREXCache && cachedObject != null && cachedObject.IsCacheable(alID) && cachedObject.HasCachedProperty(alID, (int)property))
            {                
                byte[] value = cachedObject.GetCachedProperty(alID, (int)property);
                // A cached null counts as a miss and falls through to a live read.
                if (value != null)
                {
                    readLapsTick.Stop();
                    readTickCount += readLapsTick.ElapsedTicks;                    
                    logger.LogTrace(string.Format("Obj {0} ALID {1} Cached bytes: {2}", obj, alID, string.Join(", ", value)));
                    return value;
                }
            }
            byte[] result = ArcLinkTransaction(null, obj, ArcLink.Service.Read, alID, property, state);
            // Live results are stored even when the override is on, so a forced read refreshes the
            // cache.
            if (cachedObject != null && cachedObject.IsCacheable(alID))
                cachedObject.SetCachedProperty(alID, (int)property, result);
            readLapsTick.Stop();
            readTickCount += readLapsTick.ElapsedTicks;            
            return result;
        }


        /// <summary>
        /// Resets all modules in the chain, blocking until the modules are back on line or timed out.
        /// </summary>
        /// <param name="retry">number of attempts to find the modules again after the reset</param>
        /// 
        public virtual void ResetSystem(int retry = 15)
        {
            //save number of modules already found        
            int numObjects = SearchObjects().Length;

            //send reset command
            try
            {             
                WriteBooleanAttribute(0, Attributes.General.Reset, true);               
            }
            catch { } //this will fail as we enter reset

            for (int i = 0; i < retry; i++ )
            {
                try
                {
                    //wait some time for reset process to complete
                    Thread.Sleep(3000); 

                    //this forces a reconnect which operates when a keep alive fails.
                    ResetConnection();

                    //see if count of modules remains the same
                    if (SearchObjects().Length == numObjects)
                        return;
                }
                catch { };

            }
            throw new ServerException(ServerError.TimedOut);
        }

        public bool RetrieveMappedObjects(ref int[] obj_classes, ref int[] obj_instances, ref long[] module_ids, ref int count)
        {
            bool status = false;
            try
            {
                obj_instances = SearchObjects();
                if (obj_instances != null)
                    status = true;
            }
            catch (ArcLinkError e) { status = false; }
            catch (ServerException e) { status = false; }
            catch (Exception e) { status = false; }
            if (obj_instances != null)
            {
                for (int i = 0; i < obj_instances.Length; i++)
                {
                    //get object class
                    try { obj_classes[i] = ReadShortAttribute(obj_instances[i], Attributes.General.ClassID); }
                    catch (ArcLinkError e) { status = false; }
                    catch (ServerException e) { status = false; }
                    catch (Exception e) { status = false; }
                    //Get Silicon SN (Module ID)
                    try { module_ids[i] = ReadShortAttribute(obj_instances[i], Attributes.General.SiliconSerialNum); }
                    catch (ArcLinkError e) { status = false; }
                    catch (ServerException e) { status = false; }
                    catch (Exception e) { status = false; }
                }
                count = obj_instances.Length;
            }
            else { count = 0; status = false; }
            return status;
        }

        /// <summary>
        /// Returns the alternate IP Address in string format. Empty string if not found.        
        /// </summary>
        /// <param name="obj">board number of the module.</param>
        /// <returns></returns>
        private string GetAlternateIPAddress(int obj)
        {
            System.Net.IPAddress ipAddress = null;
            //Get the IP Address
            try { ipAddress = new System.Net.IPAddress(BitConverter.GetBytes((System.Net.IPAddress.NetworkToHostOrder((int)ReadLongAttribute(obj, ArcLink.Attributes.Ethernet.AlternateIP))))); }
            catch (Exception e) { ipAddress = null; }
            string str = ipAddress == null ? null : ipAddress.ToString();
            if (str == null) str = string.Empty;            
            return str;
        }

        /// <summary>
        /// Determines if the object is Ethernet and the connected module supports the 
        /// IP address attribute.
        /// </summary>        
        private bool IsEthernetObject(int obj)
        {
            // Both the attribute and its NetworkStatus class have to be present, because the same
            // alid alone does not prove that the object is Ethernet.
            return (this.AttributeExists(obj, Attributes.Ethernet.IPAddress) && this.ReadAttributeClass(obj, Attributes.Ethernet.IPAddress, true) == AttributeClass.NetworkStatus);
        }


        /// <summary>
        /// Determines if the objectClass in a bootstrap module.  There might
        /// be cases where future modules don't follow this convention....
        /// </summary>
        private bool IsBootstrapClass(int objClass)
        {
            return objClass >= 0xF000;
        }

        /// <summary>
        /// Determines if a module is disabled
        /// </summary>
        private bool IsDisabledClass(int objClass)
        {
            return (objClass & 0x8000) != 0;
        }

        /// <summary>
        /// Disables the heart bear of a module object.
        /// </summary>
        private void DisableHeartbeat(int obj)
        {
            try
            {
                WriteBooleanAttribute(obj, Attributes.General.ArcLinkHBDisable, true);
            }
            catch (ArcLinkError e) { }
            catch (ServerException e) { }
        }

        /// <summary>
        /// Saves the flash attributes in the module, such a the boot-up time for an embedded non-chained
        /// module.  This function would typically be called after the firmware file is sent for the
        /// flash attribute area...  This command should only be done when the module is in
        /// bootstrap mode.  It will automatically move itself into bootstrap mode if the module 
        /// is not already there.
        /// </summary>
        /// <param name="obj"> the module that you want to be a the boot up master</param>
        /// <param name="automaticallyLeaveBootstrap"> whether to leave bootstrap mode after saving the
        ///                                            flash attributes or not.</param>
        public void SaveFlashAttributes(int obj, bool automaticallyLeaveBootstrap = true)
        {
            SaveFlashAttributes(obj, ArcLink.Attributes.General.Bootstrap, automaticallyLeaveBootstrap);
        }

        public void SaveFlashAttributes(int obj, object bootstrapAttrID, bool automaticallyLeaveBootstrap = true)
        {
            // first query this object to see if it is currently in bootstrap
            ushort ssn = ReadShortAttribute(obj, ArcLink.Attributes.General.SiliconSerialNum, true);
            // Flash attributes are saved only when the module is not already in bootstrap. If it
            // already is, the method does nothing.
            if (!ReadBooleanAttribute(obj, bootstrapAttrID))
            {
                WriteFlashAttributesToFlashMemory(obj, automaticallyLeaveBootstrap);
                // The state recovery expects is the opposite of automaticallyLeaveBootstrap. When
                // the module stays in bootstrap, recovery waits for bootstrap.
                RecoverAfterBootstrap(!automaticallyLeaveBootstrap, bootstrapAttrID, ssn, false);
            }
        }

        private void WriteFlashAttributesToFlashMemory(int obj, bool automaticallyLeaveBootstrap)
        {
            byte[] outBytes = new byte[1];

            try
            {
                // Byte 0 tells the module whether to leave bootstrap on its own after saving.
                outBytes[0] = (byte)(automaticallyLeaveBootstrap ? 1 : 0);
                Action(obj, Actions.General.SaveFlashAttributesToFlashMemory, outBytes);
            }
            catch (ServerException e)
            {
            }
        }
        #endregion

        #region sendfile
        public delegate bool SendFileProgressHandler(double percentComplete);

        /// <summary>Fires when we've reached another percentage milestone for filesending</summary>
        public event SendFileProgressHandler OnSendFileProgress;

        /// <summary>Fires when we've reached another percentage milestone for memory reading</summary>
        public event SendFileProgressHandler OnReadMemoryProgress;

        public enum GARSAREXSendFileFormat
        {
            ANY = 0,
            HEX = 1
        }

        /// <summary>
        /// Sends a flash file to a specified object.
        /// </summary>
        /// <remarks>
        /// Goes to boot mode before sending.  Kncutdown and Errors are sent via
        /// exceptions.
        /// </remarks>
        /// 
        /// <param name="obj">the embedded object number to send to</param>
        /// <param name="fileName">the filename of the flash application to send</param>
        /// <param name="address">the address in flash memory to store the flash application</param>
        public void SendFile(int obj, string fileName, uint address)
        {
            SendFile(obj, fileName, address, -1, true, 0x01);
        }

        /// <summary>
        /// Sends a flash file to a specified object.
        /// </summary>
        /// <remarks>
        /// Goes to boot mode before and after sending.  Kncutdown and Errors 
        /// sent via exceptions.
        /// </remarks>
        /// 
        /// <param name="obj">the embedded object number to send to</param>
        /// <param name="fileName">the filename of the flash application to send</param>
        /// <param name="address">the address in flash memory to store the flash application</param>
        /// <param name="goToBoot">if set to true, causes the device to bootstrap before 
        /// and after transfer, necessary if you don't do it yourself</param>
        public void SendFile(int obj, string fileName, uint address, bool goToBoot)
        {
            SendFile(obj, fileName, address, -1, goToBoot, 0x01);
        }

        /// <summary>
        /// Sends a flash file to the address of the first section of the given type.
        /// </summary>
        public void SendFile(int obj, string fileName, ArcLink.FirmwareFileType fileType)
        {
            uint address = 0, size = 0;
            GetFirmwareAddress(obj, fileType, ref address, ref size);
            SendFile(obj, fileName, address);
        }

        /// <summary>
        /// Sends a flash file to a specified object.
        /// </summary>
        /// <remarks>
        /// Can do automatic boot mode.  Auto-detects hex after opening file
        /// 
        /// Kncutdown and Errors are sent via exceptions.  
        /// </remarks>
        /// 
        /// <param name="obj">the embedded object number to send to</param>
        /// <param name="fileName">the filename of the flash application to send</param>
        /// <param name="address">the address in flash memory to store the flash application</param>
        public async void SendFileEx(CancellationToken cancelToken, int obj, string fileName, uint address, int msDelay = 15000, bool waitForBootExit = true)
        {
            // async void: the caller cannot await this or see any exception from it.
            await SendFileEx(cancelToken, obj, fileName, address, -1, true, msDelay, waitForBootExit);
        }

        /// <summary>
        /// Sends a flash file to a specified object.
        /// </summary>
        /// <remarks>
        /// Can do automatic boot mode.  Auto-detects hex after opening file
        /// 
        /// Kncutdown and Errors are sent via exceptions.  
        /// </remarks>
        /// 
        /// <param name="obj">the embedded object number to send to</param>
        /// <param name="fileName">the filename of the flash application to send</param>
        /// <param name="address">the address in flash memory to store the flash application</param>
        public async void SendFileEx(CancellationToken cancelToken, int obj, string fileName, uint address, bool goToBoot, int msDelay = 15000)
        {                        
            await SendFileEx(cancelToken, obj, fileName, address, -1, goToBoot, msDelay);
        }


        /// <summary>
        /// Sends a flash file to a specified object.
        /// </summary>
        /// <remarks>
        /// Can do automatic boot mode.  Auto-detects hex after opening file
        /// 
        /// Kncutdown and Errors are sent via exceptions.  
        /// </remarks>
        /// 
        /// <param name="obj">the embedded object number to send to</param>
        /// <param name="fileName">the filename of the flash application to send</param>
        /// <param name="address">the address in flash memory to store the flash application</param>
        public bool SendFileWithToken(CancellationToken cancelToken, int obj, string fileName, uint address, int overrideSize, bool goToBoot)
        {
            bool bRetVal = false;

            GARSAREXSendFileFormat format = Path.GetExtension(fileName).ToUpper() == ".HEX" ? GARSAREXSendFileFormat.HEX : GARSAREXSendFileFormat.ANY;
            
            try
            {
                if (overrideSize == -1)
                {
                    // The stream is disposed when the send returns, even when it throws.
                    using (FileStream fileBeingSent = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        bRetVal = SendFileEx(cancelToken, obj, fileBeingSent, address, overrideSize, goToBoot, format);
                }
                else // if overriding the size of the file being send, then do not attempt to open an nonexistent file; pass in a null FileStream - not used.
                    bRetVal = SendFileEx(cancelToken, obj, null, address, overrideSize, goToBoot, format);

                return bRetVal;
            }
            catch
            {
                bRetVal = false;
                throw;
            }
        }

        /// <summary>
        /// Sends a flash file to a specified object.
        /// </summary>
        /// <remarks>
        /// Can do automatic boot mode.  Auto-detects hex after opening file
        /// 
        /// Kncutdown and Errors are sent via exceptions.  
        /// </remarks>
        /// 
        /// <param name="obj">the embedded object number to send to</param>
        /// <param name="fileName">the filename of the flash application to send</param>
        /// <param name="address">the address in flash memory to store the flash application</param>
        /// <param name="goToBoot">if set to true, causes the device to bootstrap 
        /// before and after transfer, necessary if you don't do it yourself</param>        
        public void SendFile(int obj, string fileName, uint address, int overrideSize, bool goToBoot, byte flags = 0x01)
        {
            FileStream fileBeingSent = null;
            
            GARSAREXSendFileFormat format = Path.GetExtension(fileName).ToUpper() == ".HEX" ? GARSAREXSendFileFormat.HEX : GARSAREXSendFileFormat.ANY;
            try
            {
                if (overrideSize == -1)
                {
                    fileBeingSent = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    SendFile(obj, fileBeingSent, address, overrideSize, goToBoot, flags, format);
                }
                else // if overriding the size of the file being send, then do not attempt to open an nonexistent file; pass in a null FileStream - not used.
                    SendFile(obj, null, address, overrideSize, goToBoot, flags, format);
            }
            finally
            {
                if (fileBeingSent != null)
                    fileBeingSent.Close();
            }
        }

        /// <summary>
        /// Sends a flash file to a specified object in the background
        /// </summary>
        /// 
        /// <param name="obj">Embedded object number to send to</param>
        /// <param name="fileName">the file to send</param>
        /// <param name="address">the address in flash memory to store the file</param>
        /// <param name="goToBoot">whether to bootstrap before and after the transfer</param>
        public Task SendFileEx(CancellationToken cancelToken, int obj, string fileName, uint address, int overrideSize, bool goToBoot, 
            int msDelay = 15000, bool waitForBootExit = true)
        {
            GARSAREXSendFileFormat format = Path.GetExtension(fileName).ToUpper() == ".HEX" ? GARSAREXSendFileFormat.HEX : GARSAREXSendFileFormat.ANY;

            // The returned task never faults. Callers have to read SendingDataEx to learn whether
            // the send succeeded.
            return Task.Run(() =>
            {
                FileStream fileBeingSent = null;
                bool success = false;
                try
                {
                    // SendingDataEx acts as a status flag: 1 while sending, 3 after success and 2
                    // after failure. Exceptions are swallowed, so this flag is the only result the
                    // caller gets.
                    SendingDataEx = 1;
                    if (overrideSize == -1)
                    {
                        fileBeingSent = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        success = SendFileEx(cancelToken, obj, fileBeingSent, address, overrideSize, goToBoot, format, msDelay, waitForBootExit);
                    }
                    else // if overriding the size of the file being send, then do not attempt to open an nonexistent file; pass in a null FileStream - not used.
                        success = SendFileEx(cancelToken, obj, null, address, overrideSize, goToBoot, format, msDelay, waitForBootExit);
                }
                catch (Exception) { }
                finally
                {
                    if (fileBeingSent != null)
                        fileBeingSent.Close();
                    SendingDataEx = success ? 3 : 2;
                }
            });
        }

        /// <summary>
        /// Sends the contents of an already open stream file to a specified object 
        /// </summary>
        private bool SendFileEx(CancellationToken cancelToken, int obj, Stream stream, uint address, int overrideSize, bool goToBoot, GARSAREXSendFileFormat format = GARSAREXSendFileFormat.ANY, int msDelay = 15000, bool waitForBootExit = true)
        {
            try
            {
                // Keep-alive and auto-reconnect are paused for the whole transfer, because the
                // module drops off the link while it bootstraps. The finally block clears both
                // pauses even when the transfer throws.
                PauseAutoReconnect = PauseKeepAlive = true;

                if (goToBoot)
                {                    
                    // After the bootstrap, obj may point to a new object number, because
                    // ModuleBootstrap finds the module again by its silicon serial number.
                    ModuleBootstrap(ref obj, true, false, null, msDelay);

                    //Need a delay to let the module reconnect
                    Thread.Sleep(3000);
                }
                // A cancel here returns false and leaves the module in bootstrap, because the
                // exit-bootstrap step is skipped.
                if (cancelToken.IsCancellationRequested)
                    return false;

                bool success = DownloadFileContentsEx(cancelToken, obj, stream, address, overrideSize, format);

                if (cancelToken.IsCancellationRequested)
                    return false;

                if (goToBoot)
                {                    
                    // When waitForBootExit is false, the bootstrap-exit write is sent but nothing
                    // waits for the module to come back.
                    ModuleBootstrap(ref obj, false, false, null, 15000, waitForBootExit);
                }

                return success;
            }
            finally
            {                
                PauseKeepAlive = PauseAutoReconnect = false;
            }
        }

        private bool DownloadFileContentsEx(CancellationToken cancelToken, int obj, Stream stream, uint address, int overrideSize, GARSAREXSendFileFormat format = GARSAREXSendFileFormat.ANY)
        {
            uint size;

            if (overrideSize == -1)
                size = (uint)stream.Length;
            else
                size = (uint)overrideSize;

            // The transfer size is rounded up to an even byte count, for example 1001 bytes is
            // announced as 1002. The data blocks below are padded to even lengths in the same way.
            if (size % 2 != 0) { size++; }

            bool success = false;

            int openRetryCount = 3;

            // if we can't open the boot file and we've made it here with 
            // goToBoot set to true, then we are able to bootstrap, but the
            // flash destinations are not ready (for some reason, so just retry.
            while (true)
                try
                {
                    logger.LogDebug("DownloadOpen...begin...");
                    DownloadOpen(obj, address, size, 0x01);
                    logger.LogDebug("DownloadOpen...complete.");

                    break;
                }
                catch (ArcLinkError e)
                {
                    // FILE_OPEN_ERASING means the module is still erasing. The loop keeps retrying
                    // every second with no count limit, and only a cancel request stops it. A
                    // cancel breaks out of the loop and goes on to the data phase rather than
                    // returning.
                    if (e.error == (ArcLink.ErrorCode)GARSAREXFileOpenError.FILE_OPEN_ERASING)
                    {
                        Thread.Sleep(1000);

                        if (cancelToken.IsCancellationRequested)
                            break;
                    }
                    else if (e.error == (ArcLink.ErrorCode)GARSAREXFileOpenError.FILE_OPEN_OPEN && openRetryCount-- > 0)
                    {
                        try
                        { DownloadClose(obj); }
                        catch { }
                        Thread.Sleep(1000);
                        continue;
                    }
                    else
                    {
                        try
                        { DownloadClose(obj); }
                        catch { }
                        return false;
                    }
                }

            logger.LogDebug("Sending file...start...");

            int i = 0;

            // When overrideSize is set, no data is read. The module is only told to open a region
            // of that size and is then closed.
            if (overrideSize == -1)
            {
                // Each block is at most 252 bytes. ReadMemory uses the same figure as the largest
                // single transfer.
                byte[] data = new byte[252];
                while (stream.Position < stream.Length)
                {
                    if (cancelToken.IsCancellationRequested)
                        break;

                    byte[] fileData;
                    int bytesLeft = (int)(stream.Length - stream.Position);

                    if (format == GARSAREXSendFileFormat.HEX)
                    {
                        //scroll to next :
                        byte c = 0;
                        int bytetemp;

                        while (c != ':' && bytesLeft > 0)
                        {
                            bytetemp = stream.ReadByte();
                            //remove one count
                            bytesLeft--;
                            if (bytetemp == -1)//readbyte returns -1 on failure to read
                                break;
                            c = (byte)bytetemp;
                        }

                        // If no ':' is found before the end of the stream, the HEX send stops. Any
                        // bytes after the last full record are never sent.
                        if (c != ':')
                            break;

                        int idx = 0;
                        // The data buffer is 252 bytes, so a single HEX line longer than that
                        // overruns the buffer and throws.
                        data[idx++] = c;

                        while (c != '\n' && bytesLeft > 0)
                        {
                            bytetemp = stream.ReadByte();
                            bytesLeft--;
                            if (bytetemp == -1)//readbyte returns -1 on failure to read
                                break;
                            c = (byte)bytetemp;
                            data[idx++] = c;
                        }

                        // A record that ends without '\n' counts as incomplete and is dropped, and
                        // the send ends there.
                        if (c != '\n')
                            break;

                        // A HEX record is sent as one block running from ':' through '\n', padded
                        // with a trailing zero to an even length. For example, a 43-byte line goes
                        // out as 44 bytes.
                        fileData = new byte[idx % 2 == 0 ? idx : idx + 1];
                        Array.Copy(data, fileData, idx);
                    }
                    else if (252 < bytesLeft)
                    {
                        stream.Read(data, 0, 252);
                        fileData = data;
                    }
                    else
                    {
                        // The last partial block of a binary file is padded to an even length, and
                        // the pad byte stays zero. For example, 101 bytes left gives a 102-byte
                        // block.
                        fileData = new byte[bytesLeft % 2 == 0 ? bytesLeft : bytesLeft + 1];
                        stream.Read(fileData, 0, bytesLeft);
                    }

                    // An empty block means nothing is left to send. The send loop never posts an
                    // empty FileData action.
                    if (fileData.Length == 0)
                        break;

                    DownloadData(obj, fileData);
                    // success becomes true once any single block has been sent. So a zero-length
                    // stream, or a size override with no stream, reports false here.
                    success = true;

                    // The progress callback runs on every eighth block, starting with the first (i
                    // = 0, 8, 16 and so on). If the callback returns false, the download is
                    // cancelled with UserCancelled, and FileClose is skipped because it comes
                    // after this loop.
                    if ((i++ % 8) == 0) // to keep from slowing down communications
                        if (OnSendFileProgress != null && !OnSendFileProgress(((double)stream.Position / stream.Length) * 100))
                            throw new ServerException(ServerError.UserCancelled);
                }
            }

            logger.LogDebug("Sending file...done...");

            // The final progress report is made only when a stream exists. With a size override
            // the stream is null, so no report is sent.
            if (OnSendFileProgress != null && stream != null && !OnSendFileProgress(((double)stream.Position / stream.Length) * 100))
                throw new ServerException(ServerError.UserCancelled);
            // The close is best effort here, and a failure to close does not change the result.
            try
            { DownloadClose(obj); }
            catch { }

            return success;
        }

        /// <summary>
        /// Send files in a flash file send buffer to a specified object in 
        /// the same order as they were added to the buffer.
        /// </summary>
        /// <param name="obj">Object to send array of WeldSrc sections to</param>
        /// <param name="fileList">Contents of list must be formatted as a weld source firmware file!</param>
        /// <param name="goToBoot">if set to true, causes the device to bootstrap 
        /// before and after transfer, necessary if you don't do it yourself</param>
        public void SendFile(int obj, IList<FlashFileContents> fileList, bool goToBoot)
        {
            if (goToBoot)
                ModuleBootstrap(ref obj, true, false, null);

            foreach (FlashFileContents file in fileList)
                if(file.DataToWrite != null && file.address > 0 && file.size > 0)
                    DownloadFileContents(obj, file.DataToWrite, file.address, file.overrideSize);
			// else can't program the requested section 
			
            if (goToBoot)
                ModuleBootstrap(ref obj, false, false, null);
        }

        /// <summary>
		/// Saves the flash attributes before sending a flash file to a specified object the a module supporting SaveFlashAttributes command.
		/// </summary>
		/// <param name="obj">Embedded object number to send to</param>
		/// <param name="fileList">Contents of list must be formatted as a weld source firmware file!</param>
		/// <param name="saveFlashAttributes">if set to true, causes the device to save the flash attributes otherwise this fucition is same as SendFile(obj, list, goToBoot=true)</param>
		/// <param name="automaticallyLeaveBootstrap">if set to true, causes the device to leave bootstrap after a successful writing of the file</param>
        public void SaveFlashAttributesAndSendFile(int obj, System.Collections.Generic.IList<FlashFileContents> fileList, 
			bool saveFlashAttributes = true, bool automaticallyLeaveBootstrap = true)
        {
            if(saveFlashAttributes)
				SaveFlashAttributes(obj, false);
			else
				ModuleBootstrap(ref obj, true);

            foreach (FlashFileContents file in fileList)
                if(file.DataToWrite != null && file.address > 0 && file.size > 0)
                    DownloadFileContents(obj, file.DataToWrite, file.address, file.overrideSize);
			// else can't program the requested section 

			if(automaticallyLeaveBootstrap)
				ModuleBootstrap(ref obj, false);
        }


        private void DownloadOpen(int obj, uint address, uint size, byte flags)
        {
            // The layout is a 2-byte header, a flags byte, a reserved byte, a 4-byte address, a
            // 4-byte size and a 4-byte password, in that order.
            byte[] outBytes = new byte[16];
            outBytes[0] = 0;
            outBytes[1] = 1;
            outBytes[2] = flags;  // if 1 addresses enabled, if 2 disabled allow crc; if 3 both need enabled....
            outBytes[3] = 0;  // old release return as 0... new release returns address mapping id!
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(address)), 0, outBytes, 4, 4);
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(size)), 0, outBytes, 8, 4);
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Constants.AL_PASSWORD)), 0, outBytes, 12, 4);

            // erase sectors in bootloader.  This can take awhile!  We attempt to
            // make the timeout reflect the size of the data sent at an estimated
            // connection speed of 20KB per second, but the retries handle the failure
            // of that to be accurate.  This overrides the standard timeout on the command
            int oldTimeout = Timeout;
            try
            {
                // Erasing flash can outlast the normal timeout, so the timeout scales with the
                // data size. The integer division runs first and then multiplies by 1000. For
                // example, 1,000,000 bytes gives 50 × 1000 = 50000 ms. Anything up to 219,999
                // bytes gives at most 10000 ms, so the floor of 10000 ms wins.
                Timeout = Math.Max((int)size / 20000 * 1000, 10000);
                Action(obj, Actions.General.FileOpen, outBytes);
            }
            finally
            {
                Timeout = oldTimeout;
            }
        }

        private void DownloadClose(int obj)
        {
            int oldTimeout = Timeout;
            try
            {
                Timeout = 5000;
                Action(obj, Actions.General.FileClose);
            }
            finally
            { Timeout = oldTimeout; }
        }

        private void DownloadData(int obj, byte[] data)
        {         
            // flashing in data can take awhile
            int oldTimeout = Timeout;
            try
            {
                // Each FileData block gets a fixed 5 s timeout, because writing to flash is slower
                // than a normal transaction.
                Timeout = 5000;
                Action(obj, Actions.General.FileData, data);
            }
            finally
            {
                Timeout = oldTimeout;
            }
        }
        #endregion

        #region Firmware file meta data utils

        public sealed class FirmwareFlashFileDirectory
        {

            private static readonly int BankMaxRecs = 10;
            private static readonly int OriginalVendorID = 1;

            private int recIndex;
            private int vendorID;
            
            public FirmwareFlashFileDirectory()
            {
                recIndex = 0;
                FileList = new System.Collections.Generic.List<FirmwareFlashFileRecord>();
            }

            public void Init(GARSAREX_Connection cnx, int obj)
            {
                vendorID = cnx.ReadShortAttribute(obj, ArcLink.Attributes.General.VendorID);
                this.Reset();
                int bankIndex = 0;
                int totalSections = 0;
                // The directory is fetched in banks, counted by bankIndex. A bank holding
                // fewer than 10 records is the last one, and so is an ArcLink error or a reply
                // with zero sections.
                do
                {
                    byte[] inBytes = null;
                    byte[] outBytes = new byte[1];
                    try
                    {
                        outBytes[0] = (byte)bankIndex++;
                        inBytes = cnx.Action(obj, ArcLink.Actions.General.GetFlashAddress, outBytes);
                    }
                    catch (ArcLinkError e) { break; }
                    if (inBytes != null)
                    {
                        int bytePtr = 0;
                        totalSections = Functions.conv_endian(BitConverter.ToUInt16(inBytes, 0));
                        bytePtr += 2;
                        for (int i = 0; i < totalSections; i++)
                        {
                            FirmwareFlashFileRecord newRec = new FirmwareFlashFileRecord();
                            // A truncated record, with fewer than 25 bytes left, stops parsing of
                            // this bank. The records parsed before it are kept.
                            if (!newRec.Init(inBytes, ref bytePtr)) break;
                            FileList.Add(newRec);
                        }
                        if (totalSections < FirmwareFlashFileDirectory.BankMaxRecs) break;
                    }
                }
                while (totalSections > 0);
            }

            private void Reset()
            {
                this.recIndex = 0;
            }

            public bool FirmwareFileTypeExists(ArcLink.FirmwareFileType fileType)
            {
                uint address = 0, size = 0;
                this.Reset();
                // The search index is reset first, so the result does not depend on earlier
                // GetNext calls. A section of size 0 counts as absent.
                return this.GetNextMatchingSection(fileType, ref address, ref size) && size != 0;
            }
            
            public bool GetNextMatchingSection(ArcLink.FirmwareFileType fileType, ref uint address, ref uint size)
            {
                bool ret = false;
                // The search continues from recIndex and moves it on. Repeated calls therefore
                // walk through every matching section in order.
                while (this.HasMoreRecords)
                {
                    int idx = (this.recIndex++);
                    if (this.FileList[idx].HasFirmwareFileType(fileType))
                    {
                        address = this.FileList[idx].Address;
                        size = this.FileList[idx].Size;
                        ret = true;
                        break;
                    }
                }
                return ret;
            }

            public FirmwareFlashFileRecord GetNext(ArcLink.FirmwareFileType fileType)
            {
                while (this.HasMoreRecords)
                {
                    int idx = (this.recIndex++);
                    if (this.FileList[idx].HasFirmwareFileType(fileType))
                        return new FirmwareFlashFileRecord(this.FileList[idx]);
                }
                return null;
            }

            public List<FirmwareFlashFileRecord> ListAllInstances(ArcLink.FirmwareFileType fileType)
            {
                List<FirmwareFlashFileRecord> list = new List<FirmwareFlashFileRecord>();
                this.Reset();
                while (this.HasMoreRecords)
                {
                    FirmwareFlashFileRecord p = this.GetNext(fileType);
                    if (p != null)
                        list.Add(p);                    
                }
                return list;
            }                     

            public bool HasMoreRecords { get { return this.recIndex < this.FileList.Count; } }

            public int NumberOfRecords { get { return this.FileList.Count; } }
        
            public System.Collections.Generic.List<FirmwareFlashFileRecord> FileList { get; }
        
            public bool OkayToUseDefaultAddresses
            {
                get 
                {
                    // Built-in default addresses apply only to modules that report the original
                    // vendor ID.
                    return this.vendorID == FirmwareFlashFileDirectory.OriginalVendorID;
                }
            }
        }
        
        public sealed class FirmwareFlashFileRecord
        {

            #region CONSTANTS
            public static readonly int FlashFileRecordSize = 25;
            public static readonly uint InvalidAddressOrSize = 0xFFFFFFFF;
            public static readonly ushort InvalidFileType = 0xFFFF;
            #endregion

            private byte[] recBytes;

            public FirmwareFlashFileRecord()
            {
                recBytes = null;
            }

            public FirmwareFlashFileRecord(FirmwareFlashFileRecord original)
            {
                int bytePtr = 0;
                Init(original.recBytes, ref bytePtr);
            }

            public bool Init(byte[] rs, ref int bytePtr)
            {
                // Each record is 25 bytes: a 2-byte file type, a 4-byte address at offset 2, a
                // 4-byte size at offset 6, and a name at offset 10.
                if ((rs.Length - bytePtr) < FlashFileRecordSize)
                    return false;                
                recBytes = new byte[FlashFileRecordSize];
                Array.Copy(rs, bytePtr, recBytes, 0, FlashFileRecordSize);
                bytePtr += FlashFileRecordSize;
                return true;
            }

            public bool HasFirmwareFileType(ArcLink.FirmwareFileType firmwareFileType)
            {
                return this.FileType == (ushort)firmwareFileType;
            }

            public ushort FileType { get { return recBytes == null ? InvalidFileType : Functions.conv_endian(BitConverter.ToUInt16(recBytes, 0)); } }

            public uint Address { get { return recBytes == null ? InvalidAddressOrSize : Functions.conv_endian(BitConverter.ToUInt32(recBytes, 2)); } }

            public uint Size { get { return recBytes == null ? InvalidAddressOrSize : Functions.conv_endian(BitConverter.ToUInt32(recBytes, 6)); } }

            public string Name
            {
                get
                {
                    if (recBytes != null)
                    {                        
                        byte[] nameBytes = new byte[16];
                        // At most 15 name bytes are taken, and a NUL is forced at the end, so an
                        // unterminated name is still cut off.
                        Array.Copy(recBytes, 0x0A, nameBytes, 0, 15);
                        nameBytes[15] = 0;
                        string ret = Encoding.UTF8.GetString(nameBytes);
                        int i = ret.IndexOf('\0');
                        if (i >= 0)
                            ret = ret.Substring(0, i);
                        return ret;
                    }
                    return "";
                }
            }

            public ArcLink.FirmwareFileType FirmwareFileType { get { return (ArcLink.FirmwareFileType)FileType; } }
        }
        #endregion

        #region flash sender utility class
        public sealed class FlashFileSendBuffer
        {            
            private int embeddedObjectId;
            private int moduleId;            
            private GARSAREX_Connection cnx;
            private List<FlashFileContents> fileList;                   
            public bool SaveFlashSavedAttributes { get; set; }

            private FlashFileSendBuffer()
            {
                this.SaveFlashSavedAttributes = false;
            }

            public FlashFileSendBuffer(GARSAREX_Connection cnx, int embeddedObjectId)
            {
                this.SaveFlashSavedAttributes = false;
                this.cnx = cnx;
                this.embeddedObjectId = embeddedObjectId;
                this.moduleId = this.ModuleObjectId(embeddedObjectId);                
                this.fileList = new List<FlashFileContents>();
            }

            public void AddFile(ArcLink.FirmwareFileType fileType, System.IO.MemoryStream stream)
            {
                AddFile(fileType, stream, 0);
            }

            /// <summary>
            /// Gets the file type descriptor for the FirmwareFileType from the module and adds it to
            /// the list of files to send to the module.
            /// </summary>
            /// <param name="fileType">the FirmwareFileType to add</param>
            /// <param name="stream">the filestream to add at the firmware file type location</param>
            /// <exception cref="ArcLinkError">If the location of the file type can't be determined.</exception>        
            public void AddFile(ArcLink.FirmwareFileType fileType, System.IO.MemoryStream stream, int firstInstanceToSend)
            {
                List<FirmwareFlashFileRecord> recs = this.cnx.GetFirmwareFileInstances(this.moduleId, fileType);
                if (recs == null || (recs.Count <= 0))                
                    throw new ArcLinkError(ArcLink.ErrorCode.FlashFileAddressNotFound, this.moduleId, ArcLink.Service.Action, ArcLink.Property.Value, (ushort)ArcLink.Actions.General.GetFlashAddress);                
                // Resorting the list of instances.
                int numOfRecs = recs.Count;
                for (int i = 0; i < recs.Count; ++i)
                {
                    FlashFileContents file = new FlashFileContents();                    
                    // The instances are rotated so that firstInstanceToSend goes first. For
                    // example, with 3 instances and a start of 1, the order is 1, 2, 0.
                    int k = (i + firstInstanceToSend) % numOfRecs;
                    file.address = recs[k].Address;
                    file.size = recs[k].Size;
                    // Sections with a zero address or size are skipped. Every other section gets a
                    // copy of the same stream contents.
                    if (file.address > 0 && file.size > 0)
                    {                        
                        file.DataToWrite = stream;
                        this.fileList.Add(file);
                    }
                }
            }

            /// <summary>
            /// Gets the file type descriptor for the FirmwareFileType instance from the module 
            /// and adds it to the list of files to send to the module.
            /// </summary>
            /// <param name="fileType">the FirmwareFileType to add</param>
            /// <param name="instance">the instance of the fileType to add (in the event of a multiple file definition for one file type)</param>       
            /// <param name="stream">the filestream to add at the firmware file type location</param>
            public void AddFile(ArcLink.FirmwareFileType fileType, int instance, System.IO.MemoryStream stream)
            {
                FlashFileContents file = new FlashFileContents();
                this.cnx.GetFirmwareAddress(this.moduleId, fileType, instance, ref file.address, ref file.size);
                if (file.address > 0 && file.size > 0)
                {                    
                    file.DataToWrite = stream;
                    this.fileList.Add(file);
                }
            }

            /// <summary>
            /// Sends all the files added to this buffer to the module.
            /// </summary>            
            public bool SendFiles(bool goToBoot)
            {
                if (this.fileList.Count == 0) return false;
                this.cnx.SendFile(this.moduleId, this.fileList, goToBoot);
                return true;
            }

            /// <summary>
            /// Save flash attributes if supported on the module otherwise V1.0 or ArcLink B, bootstrap mode will
            /// be set and then the files in the list are sent to the module.            
            /// </summary>
            /// <param name="automaticallyLeaveBootstrap">will automatically leave bootstrap when files have completed sending</param>
            /// <returns></returns>
            public bool SaveAttributesAndSendFiles(bool automaticallyLeaveBootstrap = true)
            {
                // if there are no files nor a save flash attributes request, just return 
                if (!this.SaveFlashSavedAttributes && (this.fileList.Count == 0)) return false;
                // if not a valid object, return
                if (this.moduleId < 0) return false;
                // otherwise, go ahead and send all files in the buffer
                this.cnx.SaveFlashAttributesAndSendFile(this.moduleId, this.fileList, this.SaveFlashSavedAttributes, automaticallyLeaveBootstrap);
                return true;
            }

            public int Count { get { return fileList.Count; } }

            public int EmbeddedObjectId { get { return embeddedObjectId; } }

            public int ModuleId { get { return moduleId; } }


            private int ModuleObjectId(int obj)
            {
                // Files go to the module's main node, not to the embedded object that was passed
                // in.
                return GARSAREX_Connection.GetModuleID(this.cnx, obj);
            }
        }

        public sealed class FlashFileContents
        {
            private byte[] data;
            public uint address, size;
            public int overrideSize;

            public FlashFileContents() : this(-1) { }

            public FlashFileContents(int overrideSize)
            {
                this.data = null;
                // 0xFFFFFFFF marks an address and size that have not been set yet.
                this.address = this.size = 0xffffffff;
                this.overrideSize = overrideSize;
            }

            public System.IO.MemoryStream DataToWrite
            {
                get
                {
                    // Every get returns a new stream positioned at 0, so each section is read from
                    // the start.
                    if (this.data != null)
                        return new System.IO.MemoryStream(this.data);
                    return null;
                }

                set
                {
                    // The contents are copied at assignment, so later changes to the source stream
                    // do not show up here.
                    if (value != null)                    
                        this.data = value.ToArray();
                    else
                        data = null;                    
                }
            }
        }
        #endregion

        #region utilities
        /// <summary>
        /// Downloads any binary stream file or parts of the file (depends on what the filestream is passed in as)
        /// </summary>
        /// <param name="obj">the object id to the module</param>        
        /// <param name="stream">the stream to send</param>
        /// <param name="address">the address in the module to write the data out</param>
        /// <param name="overrideSize">-1 tells the function to use the file stream lenght as the length of the data being sent, otherwise 
        /// will send the overrideSize number of bytes as the length.</param>
        /// <param name="flags"></param>
        /// <param name="format"></param>
        public void SendFile(int obj, System.IO.Stream stream, uint address, int overrideSize, bool goToBoot, byte flags = 0x01, GARSAREXSendFileFormat format = GARSAREXSendFileFormat.ANY, int msDelay = 15000)
        {
            try
            {
                PauseKeepAlive = PauseAutoReconnect = true;

                if (goToBoot)
                    ModuleBootstrap(ref obj, true, false, null, msDelay);

                this.DownloadFileContents(obj, stream, address, overrideSize, flags, format);

                if (goToBoot)
                    ModuleBootstrap(ref obj, false, false, null);
            }
            finally
            {
                PauseKeepAlive = PauseAutoReconnect = false;
            }
        }

        /// <summary>
        /// Downloads any binary stream file or parts of the file (depends on what the filestream is passed in as)
        /// for the module with the V1.0 save flash attribute command.
        /// </summary>
        /// <param name="obj">the object id to the module</param>
        /// <param name="stream">the filestream to send</param>
        /// <param name="address">the address in the module to write the data out</param>
        /// <param name="overrideSize">-1 tells the function to use the file stream lenght as the length of the data being sent, otherwise 
        /// will send the overrideSize number of bytes as the length.</param>
        public void SaveFlashAttributesAndSendFile(int obj, System.IO.Stream stream, uint address, int overrideSize,
            bool saveFlashAttributes = true, bool automaticallyLeaveBootstrap = true)
        {
            if (saveFlashAttributes)
                this.SaveFlashAttributes(obj, false);
            else
                this.ModuleBootstrap(ref obj, true);
            this.DownloadFileContents(obj, stream, address, overrideSize);
            if (automaticallyLeaveBootstrap)
                this.ModuleBootstrap(ref obj, false);
        }

        private void DownloadFileContents(int obj, System.IO.Stream stream, uint address, int overrideSize, byte flags = 0x01, GARSAREXSendFileFormat format = GARSAREXSendFileFormat.ANY)
        {
            uint size;

            if (overrideSize == -1)
                size = (uint)stream.Length;
            else
                size = (uint)overrideSize;

            if (size % 2 != 0) size++;

            bool firstTime = true;                                                            
            
            while (true)
            {
                try 
                { 
                    this.DownloadOpen(obj, address, size, flags);                     
                    break; 
                }
                catch (ArcLinkError e) 
                { 
                    // if we can't open the boot file and we've made it here with goToBoot set to true, 
                    // then we are able to bootstrap, but the flash destinations are not ready         
                    // (for some reason, so just retry.
                    if (e.error == (ArcLink.ErrorCode)GARSAREXFileOpenError.FILE_OPEN_ERASING)
                    {
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    else if (firstTime)
                    {
                        try                        
                        { this.DownloadClose(obj); }
                        catch { }
                        firstTime = false;
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    else
                        throw;
                }
            }

            int i = 0;

            if (overrideSize == -1)
            {
                byte[] data = new byte[252];
                while (stream.Position < stream.Length)
                {
                    int bytesLeft = (int)(stream.Length - stream.Position);
                    byte[] fileData;

                    if (format == GARSAREXSendFileFormat.HEX)
                    {
                        //scroll to next ':'
                        byte c = 0;
                        int t;
                        while (c != ':' && bytesLeft > 0)
                        {
                            t = stream.ReadByte();
                            bytesLeft--; //1 byte less
                            if (t == -1) // returns -1 on failure
                                break;
                            c = (byte)t;
                        }

                        if (c != ':')
                            break;

                        int idx = 0;
                        data[idx++] = c;

                        while (c != '\n' && bytesLeft > 0)
                        {
                            t = stream.ReadByte();
                            bytesLeft--;//1 byte less
                            if (t == -1) // returns -1 on failure
                                break;
                            c = (byte)t;
                            data[idx++] = c;
                        }

                        if (c != '\n')
                            break;

                        fileData = new byte[idx % 2 == 0 ? idx : idx + 1];
                        Array.Copy(data, fileData, idx);
                    }
                    else if (252 < bytesLeft)
                    {
                        stream.Read(data, 0, 252);
                        fileData = data;
                    }
                    else
                    {
                        // The last block is padded to an even size, as the announced size was
                        // rounded up above.
                        fileData = new byte[bytesLeft % 2 == 0 ? bytesLeft : bytesLeft + 1];
                        stream.Read(fileData, 0, bytesLeft);
                    }

                    if (fileData == null || fileData.Length == 0)
                        break;

                    this.DownloadData(obj, fileData);

                    if ((i++ % 8) == 0) // to keep from slowing down communications
                        if (this.OnSendFileProgress != null && !this.OnSendFileProgress(((double)stream.Position / stream.Length) * 100))
                            throw new ServerException(ServerError.UserCancelled);
                }
            }

            if (this.OnSendFileProgress != null && stream != null && !this.OnSendFileProgress(((double)stream.Position / stream.Length) * 100))
                throw new ServerException(ServerError.UserCancelled);
            
            // Unlike the Ex path, a failure to close is thrown to the caller.
            this.DownloadClose(obj);
        }

        #region flash addressing
        /// <summary>
        /// Get the list of the instances of the firmwareType passed in.
        /// </summary>
		/// 
		/// <param name="obj"> Module object id to get the address for</param>
		/// <param name="firmwareType"> Type of firmware being sent e.g. canmaincode 
		/// 	<seealso cref="ArcLink.FirmwareFileType"/></param>
        public List<FirmwareFlashFileRecord> GetFirmwareFileInstances(int obj, ArcLink.FirmwareFileType firmwareType)
        {            
            FirmwareFlashFileDirectory finder = new FirmwareFlashFileDirectory();
            finder.Init(this, obj);
            return finder.ListAllInstances(firmwareType);            
        }

        /// <summary>
        /// Get the address of the first instance of the firmwareType passed in.
        /// </summary>
		/// 
		/// <param name="obj"> Module object id to get the address for</param>
		/// <param name="firmwareType"> Type of firmware being sent e.g. canmaincode 
		/// 	<seealso cref="ArcLink.FirmwareFileType"/></param>
		/// 
		/// <param name="address"> (ref) the address of this fileType in the module </param>
		/// <param name="size"> (ref) the size of this fileType on the module </param>        
        public void GetFirmwareAddress(int obj, ArcLink.FirmwareFileType firmwareType, ref uint address, ref uint size)
        {
            FirmwareFlashFileDirectory finder = new FirmwareFlashFileDirectory();
            finder.Init(this, obj);
            if (!finder.GetNextMatchingSection(firmwareType, ref address, ref size) && finder.OkayToUseDefaultAddresses)
                this.GetDefaultAddressAndSize(obj, firmwareType, ref address, ref size);
        }

        /// <summary>
        /// Get the address and size of the requested instance of the specified firmwareType passed in.
        /// </summary>
		/// 
		/// <param name="obj"> Module object id to get the address for</param>
		/// <param name="firmwareType"> Type of firmware being sent e.g. canmaincode 
		/// 	<seealso cref="ArcLink.FirmwareFileType"/></param>
        /// <param name="instance">which instance of the file type the address and size will be returned.</param>
		/// <param name="address"> (ref) the address of this fileType in the module </param>
		/// <param name="size"> (ref) the size of this fileType on the module </param> 
        public void GetFirmwareAddress(int obj, ArcLink.FirmwareFileType firmwareType, int instance, ref uint address, ref uint size)
        {            
            FirmwareFlashFileDirectory finder = new FirmwareFlashFileDirectory();
            try
            {
                uint sectionAddress = 0, sectionSize = 0;
                finder.Init(this, obj);
                int i = 0;
                while (finder.HasMoreRecords)
                {
                    if (finder.GetNextMatchingSection(firmwareType, ref sectionAddress, ref sectionSize))
                    {
                        if (instance == i++)
                        {
                            address = sectionAddress;
                            size = sectionSize;
                            return;
                        }
                    }
                }
            }
            catch (ArcLinkError) { }
            if (finder.OkayToUseDefaultAddresses)
                this.GetDefaultAddressAndSize(obj, firmwareType, instance, ref address, ref size);
        }

		/// <summary>
		/// Gets the default address and size. (no instance)
		/// </summary>
        public void GetDefaultAddressAndSize(int obj, ArcLink.FirmwareFileType firmwareType, ref uint address, ref uint size)
        {
            GetDefaultAddressAndSize(obj, firmwareType, 0, ref address, ref size);
        }

		/// <summary>
		/// Gets the default address and size. (selected instance)
		/// </summary>        
        private void GetDefaultAddressAndSize(int obj, ArcLink.FirmwareFileType firmwareType, int instance, ref uint address, ref uint size)
        {
            try
            {
                // first check what the module's silicon hardware is. S5 4800-series silicon has default addresses
                if (this.ReadStringAttribute(obj, ArcLink.Attributes.General.HardwareRev).Contains("G4800"))
                {
                    switch (firmwareType)
                    {
                        case ArcLink.FirmwareFileType.Boot:
                            address = FirmwareAddress.BootCode;
                            size = FirmwareAddress.BootCodeSize;
                            break;
                        case ArcLink.FirmwareFileType.DSP:
                            address = FirmwareAddress.DSPCode;
                            size = FirmwareAddress.DSPCodeSize;
                            break;
                        case ArcLink.FirmwareFileType.EEPROM:
                            address = FirmwareAddress.EEPROM;
                            size = FirmwareAddress.EEPROMSize;
                            break;
                        case ArcLink.FirmwareFileType.FatalLog:
                            address = FirmwareAddress.FatalLogs;
                            size = FirmwareAddress.FatalLogsSize;
                            break;
                        case ArcLink.FirmwareFileType.FGen:
                            address = FirmwareAddress.FGenCode;
                            size = FirmwareAddress.FGenCodeSize;
                            break;
                        case ArcLink.FirmwareFileType.FPGA:
                            address = FirmwareAddress.FPGACode;
                            size = FirmwareAddress.FPGACodeSize;
                            break;
                        case ArcLink.FirmwareFileType.Main:
                            address = FirmwareAddress.MainCode;
                            size = FirmwareAddress.MainCodeSize;
                            break;
                        case ArcLink.FirmwareFileType.Param:
                            address = FirmwareAddress.Parameters;
                            size = FirmwareAddress.ParametersSize;
                            break;
                        case ArcLink.FirmwareFileType.WeldSet:
                            address = FirmwareAddress.WeldSet;
                            size = FirmwareAddress.WeldSetSize;
                            break;
                    }
                }
                else
                {
                    // then the embedded vendor
                    bool burst = false;
                    ObjectClass objClass = (ObjectClass)this.ReadShortAttribute(obj, Attributes.General.ClassID);
                    // Ethernet and BootEnetSlave objects place EEPROM and Main at the alternative
                    // addresses.
                    if (objClass == ObjectClass.Ethernet || objClass == ObjectClass.BootEnetSlave)
                        burst = true;
                    switch (firmwareType)
                    {
                        case FirmwareFileType.Boot:
                            address = FirmwareAddressOld.BootCode;
                            size = FirmwareAddressOld.BootCodeSize;
                            break;
                        case FirmwareFileType.DSP:
                            address = 0x0E0000;
                            size = 0x005742;
                            break;
                        case FirmwareFileType.EEPROM:
                            address = burst ? FirmwareAddressOld.EthernetEEPROM : FirmwareAddressOld.EEPROM;
                            size = FirmwareAddressOld.EEPROMSize;
                            break;
                        case FirmwareFileType.FatalLog:
                            address = FirmwareAddressOld.FatalLogs;
                            size = FirmwareAddressOld.FatalLogsSize;
                            break;
                        case FirmwareFileType.FPGA:
                            address = FirmwareAddressOld.FPGACode;
                            size = FirmwareAddressOld.FPGACodeSize;
                            break;
                        case FirmwareFileType.Main:
                            address = burst ? FirmwareAddressOld.EthernetMainCode : FirmwareAddressOld.MainCode;
                            size = FirmwareAddressOld.MainCodeSize;
                            break;
                        case FirmwareFileType.Param:
                            address = FirmwareAddressOld.Parameters;
                            size = FirmwareAddressOld.ParametersSize;
                            break;
                        case FirmwareFileType.WeldSet:
                            address = FirmwareAddressOld.WeldSet;
                            size = FirmwareAddressOld.WeldSetSize;
                            break;
                    }
                }
            }
            catch (ArcLinkError e) { }
        }

        #endregion

        #region helper methods
        /// <summary>
        /// Returns the module number (embedded object 0 of the chain) that the given embedded object belongs to.
        /// Returns a value between 0 and the number of embedded objects (embedded objects is 0.....n
        /// (how many chained modules there are numerically in a chained master board).
        /// </summary>        
        /// <param name="cnx">the connection to query</param>
        /// <param name="obj">embedded object id</param>
        /// 
        /// <returns>the module number for a given embedded object (e.g. module)</returns>
        public static int GetModuleID(GARSAREX_Connection cnx, int obj)
        {
            int modID = 0;
            if (cnx != null)
            {
                if (obj >= 0)
                {
                    try
                    {
                        short embeddedObjNum = cnx.ReadByteAttribute(obj, Attributes.General.EmbeddedObjNum);
                        // The embedded object number is this object's offset from its main node.
                        // For example, object 5 with offset 2 belongs to module 3. A result below
                        // 0 is clamped to 0.
                        modID = obj - embeddedObjNum;
                        if (modID < 0) modID = 0;
                    }
                    catch (ArcLinkError e) { }
                }
            }
            return modID;
        }

        /// <summary>
        /// Check if a bootstrasped application has completed flashing and the module has completed booting
        /// </summary>
        /// <param name="ssn">The silicon serial number of the module</param>
        public void WaitForProgramming(ushort ssn)
        {
            this.RecoverAfterBootstrap(false, ArcLink.Attributes.General.Bootstrap, ssn, false, null, false);
        }

        private static int GetWeldModeVersion(String fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    byte[] buf = new byte[0x400];
                    stream.Read(buf, 0, 0x400);
                    // Only the first 1 KB of the file is examined, with a NUL forced at the end. A
                    // file with no "xml" in it counts as version 1.
                    buf[0x3FF] = 0;
                    String header = Encoding.ASCII.GetString(buf);
                    if (!header.Contains("xml"))
                        return 1;
                    String[] list = header.Split(new char[] { '"' });
                    for (int i = 0; i < list.Length; i++)
                        if (list[i].Contains("weldmode version"))
                            return Convert.ToInt32(list[i + 1]);
                }
                catch { }
            }

            return 1;
        }

        /// <summary>
        /// This sends weld mode 0 to a unit, if the unit isn't already in mode 0 (most likely weld source is 
        /// already in mode 0, in which case you shouldn't need to call this method -- but to force it, you can).
        /// Only works on from-the-factory E220 units.
        /// Both instrument ID's should be the weld controller and weld source IDs respectively.
        /// </summary>        
        public void SendMode0(int wsObj, int wcObj, string fileName)
        {
            this.SendMode0(wsObj, wcObj, fileName, 0, 0);
        }

        /// <summary>
        /// This sends weld mode 0 to a unit, if the unit isn't already in mode 0 (most likely weld source is 
        /// already in mode 0, in which case you shouldn't need to call this method -- but to force it, you can).
        /// Both instrument ID's should be the weld controller and weld source IDs respectively.
        /// </summary>        
        public void SendMode0(int wsObj, int wcObj, string fileName, int group, int schedule)
        {            
            bool useWeldDev = this.HasWeldDevVersionSupport(wcObj);
            uint destAddress = this.ReadLongAttribute(wcObj, ArcLink.Attributes.WeldController.Mode0RamStart);
            int version = GetWeldModeVersion(fileName);
                              
            //Only need to do this for modules with new Flash Address Structure and correct version of the Weld Source
            if (useWeldDev)
            {
                //check WeldDev dll version
                uint weldDevVersion = ~(0U);
                try
                {
                    weldDevVersion = this.ReadLongAttribute(wcObj, ArcLink.Attributes.WeldController.WeldDevVersion);
                    // The WeldDev version carries the weld-mode version in its last two decimal
                    // digits. For example, 1203 means version 3.
                    if (version != weldDevVersion % 100)
                        throw new ApplicationException(
							string.Format(Localizer.GetLocalizedUIString("Error_WeldModeVersion"), version, weldDevVersion % 100));
                }
                catch (ArcLinkError e) { }

                // The converted file goes to a random temporary path, which the finally block
                // deletes even when the conversion or the send fails.
                string exportPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                try
                {            
                    uint fgenAddress = this.ReadLongAttribute(wcObj, ArcLink.Attributes.WeldController.FGenMode0Address);                    
                    StringBuilder errorString = new StringBuilder();
                    errorString.EnsureCapacity(2048);
                    StringBuilder warnString = new StringBuilder();
                    warnString.EnsureCapacity(2048);

                    int result = -1;
                    // The DLL name and entry point both carry the file's weld-mode version, so
                    // each version needs its own DLL next to the running executable.
                    IntPtr hModule = LoadLibrary(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\WeldDevDll_v" + version + ".dll");
                    if (hModule != IntPtr.Zero)
                    {
                        IntPtr importExportPtr = GetProcAddress(hModule, "ImportAndExportWeldModeV" + version);
                        IntPtr freeStuffPtr = GetProcAddress(hModule, "FreeVCLStuff");
                        if (importExportPtr != IntPtr.Zero)
                        {
                            try
                            {
                                result = (Marshal.GetDelegateForFunctionPointer(importExportPtr, typeof(WeldDev_ImportAndExportWeldMode)) as WeldDev_ImportAndExportWeldMode).Invoke(fileName, exportPath, destAddress, fgenAddress, errorString, warnString);
                                // The DLL's cleanup routine, when it exists, is called before the
                                // library is unloaded.
                                if (freeStuffPtr != IntPtr.Zero)
                                    (Marshal.GetDelegateForFunctionPointer(freeStuffPtr, typeof(WeldDev_FreeStuff)) as WeldDev_FreeStuff)();                                
                            }
                            finally
                            {
                                try
                                {
                                    FreeLibrary(hModule);
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            FreeLibrary(hModule);
                            throw new ApplicationException("Could not find the correct function in the WeldDev DLL.");
                        }
                    }
                    else
                        throw new ApplicationException("Could not load the necessary WeldDev DLL.");

					// A non-zero result from the DLL is reported as a write failure carrying the
					// DLL's error text.
					if (result != 0)
						throw new ArcLinkError(ErrorCode.WriteFailed, wsObj, Service.Write, Property.Value, (ushort)0, errorString.ToString());

                    this.SendFile(wsObj, exportPath, destAddress, false);
                    this.Action(wcObj, ArcLink.Actions.WeldController.SendMode0ToFGen);
                }
                finally
                {
                    File.Delete(exportPath);
                }                
            }
            else
            {
                if (version != 1)
                    throw new ApplicationException(
                        string.Format(Localizer.GetLocalizedUIString("Error_WeldModeVersion"), version, 1));
                this.SendFile(wsObj, fileName, destAddress, false);
            }

            // The module gets up to about 3 s to report this group as programmed (0xFF). The loop
            // gives up without an error if it never does.
            for (int t = 0; t < 3; t++)
            {
                if (this.ReadByteAttribute(wsObj, 534 + group) == 0xFF) // Programmed 
                    break;
                Thread.Sleep(1000);
            }

            ushort mode = this.GetCrossRefAttribute(wsObj, ArcLink.Attributes.WeldController.WeldMode, ObjectClass.WeldCont, (byte)group, 0, (byte)schedule);
            
            // The mode is written first to the LowLimit property of the Weld1 state and then to
            // the Value property. Each write waits for the same programmed flag.
            this.WriteShortAttribute(wsObj, mode, 0, WeldSeqState.Weld1, Property.LowLimit);
            for (int t = 0; t < 3; t++)
            {
                if (this.ReadByteAttribute(wsObj, 534 + group) == 0xFF) // Programmed 
                    break;
                Thread.Sleep(1000);
            }

            this.WriteShortAttribute(wsObj, mode, 0);
            for (int t = 0; t < 3; t++)
            {
                if (this.ReadByteAttribute(wsObj, 534 + group) == 0xFF) // Programmed 
                    break;
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Gets a single weld procedure based on weld mode
        /// </summary>
        public WeldProcedureData GetWeldProcedureData(int obj, ushort weldMode)
        {
            byte[] outBytes = new byte[2];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(weldMode)), 0, outBytes, 0, 2);
            return new WeldProcedureData(weldMode, this.Action(obj, ArcLink.Actions.WeldController.ReadProcedureData, outBytes));
        }
        
        /// <summary>
        /// Gets a single weld procedure based on weld mode
        /// </summary>
        public WeldProcedureDataExtended GetWeldProcedureData(int obj, int weldMode)
        {
            byte[] outBytes = new byte[2];
            Array.Clear(outBytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)weldMode)), 0, outBytes, 0, 2);
            WeldProcedureDataExtended rs = 
                (WeldProcedureDataExtended)(new WeldProcedureData((ushort)weldMode, 
                this.Action(obj, ArcLink.Actions.WeldController.ReadProcedureData, outBytes)));
            rs.wireTypeDescr = "";
            rs.categoryMask = 0;
            rs.categoryID = new List<ushort>();
            return rs;
        }

        /// <summary>
        /// Gets a single weld procedure based on weld mode
        /// </summary>
        public WeldProcedureDataExtended GetWeldProcedureDataExtended(int obj, int weldMode)
        {
            byte[] outBytes = new byte[2];
            Array.Clear(outBytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)weldMode)), 0, outBytes, 0, 2);
            return new WeldProcedureDataExtended((ushort)weldMode, 
				this.Action(obj, ArcLink.Actions.WeldController.ReadProcedureDataExtended, outBytes));

        }

        /// <summary>
        /// Uses multiple queries based on weld mode's i(n commands supported in FW version 7.08 or later, which greatly 
        /// improves pagebuilder, specifically) 
        /// </summary>
        public IEnumerable<WeldProcedureDataExtended> GetWeldProcedureData(int obj, bool extended = true, List<int> modes = null)
        {            
            if (modes == null)
            {
                // use XRefAttributes map if it's there (uDac 500A doesn't support anything here)
                try
                {
                    Dictionary<int, string> m = FlexibleWeldTableSearchRequest.GetModeGasMixMap(this, obj);
                    // The mode list comes from the cross-reference map when one exists. Otherwise
                    // the legacy table search below is used.
                    modes = (from k in m select k.Key).ToList();
                    modes.Sort();
                }
                catch (Exception e) { }
                // otherwise, legacy path
                if(modes == null || modes.Count == 0)
                    modes = this.SearchWeldModes(obj).ConvertAll(x => (int)x).ToList();                
            }
            // This is an iterator, so nothing is read from the module until the caller enumerates
            // it, and each mode costs one action.
            if (extended)
                foreach (int m in modes)
                    yield return this.GetWeldProcedureDataExtended(obj, m);
            else
                foreach (int m in modes)
                    yield return this.GetWeldProcedureData(obj, m);            
        }

        public List<ushort> SearchWeldModes(int obj) { return this.SearchWeldModes(obj, (ModeDescriptor)0, (ModeDescriptor)0); }

        public List<ushort> SearchWeldModes(int obj, ModeDescriptor desc, ModeDescriptor descCareMask)
        {
            List<ushort> rs = new List<ushort>();
            ushort startMode = 0;
            // Up to 64 modes are requested per pass. A full page means more modes may follow, and
            // the next pass starts one past the last mode received.
            int modesPerPass = 0x40; // Defined in WeldSrc_2 source code
            int count = 0;
            do
            {
                int place = 0;
                byte[] outBytes = new byte[16];

                Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)desc)), 0, outBytes, place, 4);  //ModeDescriptor
                place += 4;
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)descCareMask)), 0, outBytes, place, 4);  //ModeDescriptorCareMask
                place += 4;
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(startMode)), 0, outBytes, place, 2);  //Starting Weld location
                place += 2;
                outBytes[place++] = (byte) modesPerPass;  // NumModesToRead
                outBytes[place++] = 0; 
                outBytes[place++] = 0; 
                outBytes[place++] = 0; 
                outBytes[place++] = 0; 
                //Search Resolution
                //0 - return all weld modes, starting with Weld Mode  
                // Values 1-4 refer to which character (1-4) of a 4-character workpoint description is used. Only this character will be examined for changes when using optimized search  
                outBytes[place++] = (byte) ((int) descCareMask == 0 ? 0 : 16); 
                
                byte[] inBytes = this.Action(obj, ArcLink.Actions.WeldController.SearchWeldTable, outBytes);

                count = inBytes.Length / 2;
                for (int j = 0; j < count; j++)
                    rs.Add(Functions.conv_endian(BitConverter.ToUInt16(inBytes, j * 2)));

                // rs holds every mode found so far, so this break triggers only when the first
                // pass returns nothing.
                if (rs.Count == 0)
                    break;

                startMode = (ushort)(rs[rs.Count - 1] + 1);
            }
            while (count == modesPerPass);
            return rs;
        }

        /// <summary>
        /// Search weld modes based on the process type.
        /// </summary>
        /// <returns>A list of modes for weld process type.</returns>
        public List<ushort> SearchWeldModes(int obj, WeldProcessType processType)
        {
            List<ushort> rs = new List<ushort>();
            ushort startMode = 0;
            int modesPerPass = 0x40; // Defined in WeldSrc_2 source code
            int count = 0;
            do
            {
                int place = 0;
                byte[] outBytes = new byte[16];

                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(0u)), 0, outBytes, place, 4);  //ModeDescriptor
                place += 4;
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(0u)), 0, outBytes, place, 4);  //ModeDescriptorCareMask
                place += 4;
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(startMode)), 0, outBytes, place, 2);  //Starting Weld location
                place += 2;
                outBytes[place++] = (byte)modesPerPass;  // NumModesToRead
                outBytes[place++] = (byte)processType;
                outBytes[place++] = 0;
                outBytes[place++] = 0;
                outBytes[place++] = 0;
                outBytes[place++] = 1; //Search Resolution
                                   //0 - return all weld modes, starting with Weld Mode  
                                   // Values 1-4 refer to which character (1-4) of a 4-character workpoint description is used. Only this character will be examined for changes when using optimized search  

                byte[] inBytes = this.Action(obj, ArcLink.Actions.WeldController.SearchWeldTable, outBytes);

                count = inBytes.Length / 2;
                for (int j = 0; j < count; j++)
                    rs.Add(Functions.conv_endian(BitConverter.ToUInt16(inBytes, j * 2)));

                if (rs.Count == 0)
                    break;

                startMode = (ushort)(rs[rs.Count - 1] + 1);
            }
            while (count == modesPerPass);
            return rs;
        }

        public List<string> GetWeldModeCategories(int obj, int numberOfCategories, char[] languageID, bool returnDefault)
        {
            List<string> list = new List<string>(numberOfCategories);
            for (int i = 0; i < numberOfCategories; ++i)
            {
                string categoryName = "";
                try
                {
                    categoryName = this.GetWeldModeCategoryName(obj, (char)i, languageID, returnDefault);
                }
                catch (ArcLinkError) { categoryName = GARSAREX.Localizer.GetLocalizedUIString("msg_Unknown"); }
                list.Insert(i, categoryName);
            }
            return list;
        }

        public string GetWeldModeCategoryName(int obj, char categoryID, char[] languageID, bool returnDefault) 
        {
            int payloadLength = 5;
            byte[] outBytes = new byte[payloadLength];
            Array.Clear(outBytes, 0, payloadLength);
            int place = 0;
            // make the payload                                    
            outBytes[place++] = (byte)categoryID;
            // languageID must hold at least three characters, or this throws.
            outBytes[place++] = (byte)languageID[0];
            outBytes[place++] = (byte)languageID[1];
            outBytes[place++] = (byte)languageID[2];
            outBytes[place++] = (byte)(returnDefault ? 0x01 : 0x00);
            if (place > payloadLength)
				throw new ArcLinkError((ErrorCode)0xFF, obj, Service.Action, Property.Value, (ushort)Actions.WeldController.GetCategoryName);
            // send the command to the object
            byte[] rc = this.Action(obj, ArcLink.Actions.WeldController.GetCategoryName, outBytes);
            // return a string
            return System.Text.Encoding.ASCII.GetString(rc, 0, rc.Length);
        }

        public short GetTrimScaled(int obj, ushort weldMode, ushort workpoint, object alid, short unscaled)
        {
            byte[] outBytes = new byte[8];
            int place = 0;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Convert.ToUInt16(alid))), 0, outBytes, place, 2);
            place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(weldMode)), 0, outBytes, place, 2);
            place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(workpoint)), 0, outBytes, place, 2);
            place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)unscaled)), 0, outBytes, place, 2);
            place += 2;
            
            byte[] inBytes = this.Action(obj, ArcLink.Actions.WeldController.GetTrimScaled, outBytes);
            
            // The first reply byte is a status code, and anything other than zero is thrown as an
            // ArcLink error. The value follows in bytes 1 and 2.
            if (inBytes[0] != 0)
                    throw new ArcLinkError((ErrorCode)inBytes[0], obj, Service.Action, Property.Value, (ushort)ArcLink.Actions.WeldController.GetTrimScaled);

            return (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 1));
        }

        public ushort GetTrimUnscaled(int obj, ushort weldMode, ushort workpoint, object alid, short scaled)
        {
            byte[] outBytes = new byte[8];
            int place = 0;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Convert.ToUInt16(alid))), 0, outBytes, place, 2);
            place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(weldMode)), 0, outBytes, place, 2);
            place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(workpoint)), 0, outBytes, place, 2);
            place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)scaled)), 0, outBytes, place, 2);
            place += 2;

            byte[] inBytes = this.Action(obj, ArcLink.Actions.WeldController.GetTrimUnscaled, outBytes);

            if (inBytes[0] != 0)
                throw new ArcLinkError((ErrorCode)inBytes[0], obj, Service.Action, Property.Value, (ushort)ArcLink.Actions.WeldController.GetTrimUnscaled);

            return Functions.conv_endian(BitConverter.ToUInt16(inBytes, 1));
        }


        public void GetTrimInfo(int obj, ushort weldMode, object alid, out short max, out short min, out Units units, out int decimalPlaces, out string name)
        {
            byte[] outBytes = new byte[4];
            int place = 0;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Convert.ToUInt16(alid))), 0, outBytes, place, 2);
            place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(weldMode)), 0, outBytes, place, 2);
            place += 2;
            
            byte[] inBytes = this.Action(obj, ArcLink.Actions.WeldController.ReadTrimInfo, outBytes);
            
            // The reply layout is max at byte 0, min at byte 2, units at byte 4, decimal places at
            // byte 5, and a name of up to 17 bytes starting at byte 6.
            max = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 0));
            min = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 2));
            units = (Units)inBytes[4];
            decimalPlaces = inBytes[5];

            name = System.Text.Encoding.ASCII.GetString(inBytes, 6, 17);
            int i = name.IndexOf('\0');
            if (i >= 0)
                name = name.Substring(0, i);
        }

        public void GetSystemInterfaceInfo(int obj, ushort weldMode, 
			out short maxFreq, out short nomFreq, out short minFreq, out short maxBal, out short nomBal, out short minBal, out byte waveCtrlNumDCOffset)
        {
            byte[] outBytes = new byte[4];
            int place = 0;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(weldMode)), 0, outBytes, place, 2);
            place += 2;
            
            byte[] inBytes = this.Action(obj, Actions.WeldController.ReadSysIntItems, outBytes);

            // The reply gives frequency and balance in min, nominal, max order, even though the
            // parameters list max first.
            minFreq = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 0));
            nomFreq = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 2));
            maxFreq = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 4));
            minBal = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 6));
            nomBal = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 8));
            maxBal = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 10));
            waveCtrlNumDCOffset = inBytes[12];
        }

        /// <summary>
        /// Gets the AutoEnabled state from Auto-Data for suggested settings (temps only). 
        /// </summary>
        /// <remarks>
        /// Used by XML interface to show what to suggest based on procedure... 
        /// Taken from site compensation.
        /// </remarks>
        public bool GetAutoDataEnabledStates(int obj, int weldMode, 
            out bool Preflow_AutoEnabled, out bool RunIn_AutoEnabled, out bool Start_AutoEnabled, 
            out bool Crater_AutoEnabled, out bool BurnBack_AutoEnabled, out bool PostFlow_AutoEnabled)
        {
            bool success = false;
            Preflow_AutoEnabled = false;
			RunIn_AutoEnabled = false;
			Start_AutoEnabled = false;
			Crater_AutoEnabled = false;
			BurnBack_AutoEnabled = false;
			PostFlow_AutoEnabled = false;

            try
            {
                foreach (AutoData item in GetAutoDataList(obj, weldMode))
                    switch (item.state)
                    {
                        // state selects the sequence phase. A flag is set only when both the
                        // object class and the auto-suggestion attribute match the pair expected
                        // for that phase.
                        case 2:
                            if ((ushort)item.objClass == 0 && item.autoAttribID == (ushort)ArcLink.Attributes.WeldController.PreflowTimer_AutoSuggestionEnabled)
                                Preflow_AutoEnabled = true;
                            break;
                        case 3:
                            if ((ushort)item.objClass == 2 && item.autoAttribID == (ushort)ArcLink.Attributes.WeldController.RunInWFS_AutoSuggestionEnabled)
                                RunIn_AutoEnabled = true;
                            break;
                        case 4:
                            if ((ushort)item.objClass == 1 && item.autoAttribID == (ushort)ArcLink.Attributes.WeldController.StartWFS_AutoSuggestionEnabled)
                                Start_AutoEnabled = true;
                            break;
                        case 5:
                            if ((ushort)item.objClass == 0 && item.autoAttribID == (ushort)ArcLink.Attributes.WeldController.PreflowTimer_AutoSuggestionEnabled)
                                Start_AutoEnabled = true;
                            break;
                        case 8:
                            if ((ushort)item.objClass == 0 && item.autoAttribID == (ushort)ArcLink.Attributes.WeldController.PreflowTimer_AutoSuggestionEnabled)
                                Crater_AutoEnabled = true;
                            break;
                        case 9:
                            if ((ushort)item.objClass == 1 && item.autoAttribID == (ushort)ArcLink.Attributes.WeldController.StartWFS_AutoSuggestionEnabled)
                                Crater_AutoEnabled = true;
                            break;
                        case 10:
                            if ((ushort)item.objClass == 0 && item.autoAttribID == (ushort)ArcLink.Attributes.WeldController.PreflowTimer_AutoSuggestionEnabled)
                                BurnBack_AutoEnabled = true;
                            break;
                        case 11:
                            if ((ushort)item.objClass == 0 && item.autoAttribID == (ushort)ArcLink.Attributes.WeldController.PreflowTimer_AutoSuggestionEnabled)
                                PostFlow_AutoEnabled = true;
                            break;
                    }

                success = true;
            }
            catch (ArcLinkError) 
            { 
                success = false; 
            }

            return success;
        }

        public struct AutoData
        {
            public ushort autoAttribID;
            public ObjectClass objClass;
            public byte state;
            public byte autoGroup;
            public byte flags;
        }

        /// <summary>
        /// Returns the data specific "Auto_Suggest" items for procedure "weldMode".
        /// </summary>
        public List<AutoData> GetAutoDataList(int obj, int weldMode)
        {
            List<AutoData> list = new List<AutoData>();

            byte[] outBytes = new byte[2];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)weldMode)), 0, outBytes, 0, 2);

            byte[] listOfUpTo255Modes = this.Action(obj, Actions.WeldController.AutoData, outBytes);

            int size = listOfUpTo255Modes.Length;
            int maxLength = 64;
            int i = 0;

            // Entries are 7 bytes each. Parsing runs only while the remaining length is over 6 and
            // under 64, so a reply of 64 bytes or more yields nothing.
            while (size < maxLength && size > 6)
            {
                AutoData d = new AutoData();
                int place = 0;
                d.autoAttribID = Functions.conv_endian(BitConverter.ToUInt16(listOfUpTo255Modes, i + place));
                place += 2;
                d.objClass = (ObjectClass)Functions.conv_endian((ushort)BitConverter.ToInt16(listOfUpTo255Modes, i + place));
                place += 2;
                d.state = listOfUpTo255Modes[i + place];
                place += 1;
                d.autoGroup = listOfUpTo255Modes[i + place];
                place += 1;
                d.flags = listOfUpTo255Modes[i + place];
                place += 1;
                list.Add(d);
                size -= place;
                i += place;
            }

            return list;
        }

        /// <summary>
        /// This function is to stop certain procedure selection options from causing a crash when selected.
        /// This function cannot be used to guarantee that a procedure selection option is supported, the
        /// system settings in the power source can hide this procedure, yet the procedure selection can still be available.
        /// Thorough testing in production environment required when programming firmware.
        /// </summary>
        /// <param name="optionsSelectWeldSet"> Declare: List&lt;ArcLink.AttributeEnumeration&gt; selectWeldSet = wsCnx.ReadAttributeEnumerationValues(wsObj, Attributes.General.SelectedWeldSetFile1);
        /// Send it as the first parameter and it will be modified</param>
        public void WeldSetSelectionAdjust(ref List<ArcLink.AttributeEnumeration> optionsSelectWeldSet, ref int optionsInitValue, ref int optionsLoLimit, ref int optionsHiLimit)
        {
            // The flash directory is always read from object 0.
            int obj = 0;
            bool weldsetpresent = false, wappresent = false, validaddress = false;

            GARSAREX_Connection.FirmwareFlashFileDirectory finder = new GARSAREX_Connection.FirmwareFlashFileDirectory();
            finder.Init(this, obj);

            if ((optionsSelectWeldSet.Count > 2) && finder.FirmwareFileTypeExists(ArcLink.FirmwareFileType.WeldSetUser))
                wappresent = true;
            if ((optionsSelectWeldSet.Count > 1) && finder.FirmwareFileTypeExists(ArcLink.FirmwareFileType.WeldSet2))
                weldsetpresent = true;
            if (optionsSelectWeldSet.Count > 0)
            {
                if (finder.FirmwareFileTypeExists(ArcLink.FirmwareFileType.WeldSet))
                    validaddress = true;
                else if (finder.OkayToUseDefaultAddresses)
                {
                    uint address = 0, size = 0;
                    this.GetDefaultAddressAndSize(obj, ArcLink.FirmwareFileType.WeldSet, ref address, ref size);
                    if (address > 0 && size > 0)
                        validaddress = true;
                }
            }
            // Removals go from the highest index down, so each RemoveAt still hits the position it
            // was meant for.
            if (!wappresent)
            {
                if (optionsSelectWeldSet.Count > 2)
                    optionsSelectWeldSet.RemoveAt(2);
            }
            if (!weldsetpresent)
            {
                if (optionsSelectWeldSet.Count > 1)
                    optionsSelectWeldSet.RemoveAt(1);
            }
            if (!validaddress)
            {
                if (optionsSelectWeldSet.Count > 0)
                    optionsSelectWeldSet.RemoveAt(0);
            }
        }

        public ushort GetCrossRefAttribute(int obj, object alid, ObjectClass objClass, byte group, byte instance, byte schedule)
        {
            ushort attrib = Convert.ToUInt16(alid);
            byte[] outBytes = new byte[7];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(attrib)), 0, outBytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)objClass)), 0, outBytes, 2, 2);
            outBytes[4] = group;
            outBytes[5] = instance;
            outBytes[6] = schedule;
            byte[] inBytes = this.Action(obj, ArcLink.Actions.General.CrossReference, outBytes);
            return Functions.conv_endian(BitConverter.ToUInt16(inBytes, 0));
        }

        public void GetCrossRefAttribute(int obj, object seqAlid, out ushort alid, out ObjectClass objClass, out byte group, out byte instance, out byte schedule)
        {
            ushort seqID = Convert.ToUInt16(seqAlid);
            byte[] outBytes = new byte[2];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(seqID)), 0, outBytes, 0, 2);
            byte[] inBytes = this.Action(obj, ArcLink.Actions.General.ObjCrossRef, outBytes);
            alid = Functions.conv_endian(BitConverter.ToUInt16(inBytes, 0));
            objClass = (ObjectClass)Functions.conv_endian(BitConverter.ToUInt16(inBytes, 2));
            group = inBytes[4];
            instance = inBytes[5];
            schedule = inBytes[6];
        }
        #endregion

        #region state fanout methods
        /// <summary>gets/sets weld sequencer settings prettier
        /// too bad in C# we can't taylor template boys like HTML</summary>
        public void WriteShortAttributeStateFanout(int obj, object alid, ushort value, WeldSeqStateMask states)
        {
            ushort[] values = new ushort[16];
            for (int i = 0; i < 16; i++)
                values[i] = value;
            this.WriteShortAttributeStateFanout(obj, alid, values, states);
        }

        /// <summary>get/sets weld sequencer settings prettier
        /// too bad in C# we can't taylor template boys like HTML</summary>
        public void WriteShortAttributeStateFanout(int obj, object alid, ushort[] values, WeldSeqStateMask states)
        {
            ushort msk = (ushort)states;
            int count = 0;
            // Only the states whose bit is set in the mask get a value. values is consumed in
            // order, one entry per set bit, starting from the lowest bit.
            for (int i = 0; i < 16; i++)
                if ((msk & (1 << i)) != 0)
                    count++;
            // The payload is a 2-byte alid, then a 2-byte mask, then 2 bytes for each selected
            // state. For example, a mask of 0x0005 gives 4 + 4 = 8 bytes.
            byte[] outBytes = new byte[4 + 2 * count];

            int place = 0;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Convert.ToUInt16(alid))), 0, outBytes, place, 2); place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(msk)), 0, outBytes, place, 2); place += 2;
            int n = 0;
            for (int i = 0; i < 16; i++)
                if ((msk & (1 << i)) != 0)
                {
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian(values[n++])), 0, outBytes, place, 2); place += 2;
                }
            this.Action(obj, ArcLink.Actions.WeldSequencer.WriteSequencerValues, outBytes);
        }

        /// <summary>get/sets weld sequencer settings prettier
        /// too bad in C# we can't taylor template boys like HTML</summary>
        public short[] ReadShortAttributeStateFanout(int obj, object alid, WeldSeqStateMask states)
        {
            ushort msk = (ushort)states;
            byte[] outBytes = new byte[4];
            int place = 0;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Convert.ToUInt16(alid))), 0, outBytes, place, 2); place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(msk)), 0, outBytes, place, 2); place += 2;

            byte[] inBytes = this.Action(obj, ArcLink.Actions.WeldSequencer.ReadSequencerValues, outBytes);

            place = 0;
            // The mask in the reply, not the one requested, decides which slots are filled. States
            // that are not set stay 0 in the 16-entry result.
            msk = Functions.conv_endian(BitConverter.ToUInt16(inBytes, 0)); place += 2;
            short[] returnBytes = new short[16];
            for (int i = 0; i < 16; i++)
                if ((msk & (1 << i)) != 0)
                {
                    returnBytes[i] = (short)Functions.conv_endian(BitConverter.ToUInt16(inBytes, place));
                    place += 2;
                }
            return returnBytes;
        }

        public void WriteByteAttributeStateFanout(int obj, object alid, byte value, WeldSeqStateMask states)
        {
            byte[] values = new byte[16];
            for (int i = 0; i < 16; i++)
                values[i] = value;
            this.WriteByteAttributeStateFanout(obj, alid, values, states);
        }

        public void WriteByteAttributeStateFanout(int obj, object alid, byte[] values, WeldSeqStateMask states)
        {
            ushort msk = (ushort)states;
            int count = 0;
            for (int i = 0; i < 16; i++)
                if ((msk & (1 << i)) != 0)
                    count++;
            byte[] outBytes = new byte[4 + count];

            int place = 0;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Convert.ToUInt16(alid))), 0, outBytes, place, 2); place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(msk)), 0, outBytes, place, 2); place += 2;
            int n = 0;
            for (int i = 0; i < 16; i++)
                if ((msk & (1 << i)) != 0)
                {
                    outBytes[place] = values[n++]; place++;
                }
            this.Action(obj, ArcLink.Actions.WeldSequencer.WriteSequencerValues, outBytes);
        }

        public byte[] ReadByteAttributeStateFanout(int obj, object alid, WeldSeqStateMask states)
        {
            ushort msk = (ushort)states;
            byte[] outBytes = new byte[4];
            int place = 0;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Convert.ToUInt16(alid))), 0, outBytes, place, 2); place += 2;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(msk)), 0, outBytes, place, 2); place += 2;

            byte[] inBytes = this.Action(obj, ArcLink.Actions.WeldSequencer.ReadSequencerValues, outBytes);

            place = 0;
            msk = Functions.conv_endian(BitConverter.ToUInt16(inBytes, 0)); place += 2;
            byte[] returnBytes = new byte[16];
            for (int i = 0; i < 16; i++)
                if ((msk & (1 << i)) != 0)
                {
                    returnBytes[i] = inBytes[place]; place++;
                }
            return returnBytes;
        }
        #endregion

        #region write base functions
        /// <summary>Writes the attribute's low limit (as a string)</summary>
        public void WriteAttributeLowLimit(int obj, object alid, string value) { this.WriteAttribute(obj, Convert.ToInt32(alid), value, WeldSeqState.Idle, Property.LowLimit); }

        /// <summary>Writes the attribute's high limit (as a string)</summary>
        public void WriteAttributeHighLimit(int obj, object alid, string value) { this.WriteAttribute(obj, Convert.ToInt32(alid), value, WeldSeqState.Idle, Property.HighLimit); }

        /// <summary>Writes the attribute (as a string)</summary>
        public void WriteAttribute(int obj, object alid, string value) { this.WriteAttribute(obj, Convert.ToInt32(alid), value, WeldSeqState.Idle, Property.Value); }
        /// <summary>Writes the attribute (as a string)</summary>
        public void WriteAttribute(int obj, object alid, string value, WeldSeqState state) { this.WriteAttribute(obj, Convert.ToInt32(alid), value, state, Property.Value); }

        /// <summary>Writes the attribute (as a string)</summary>
        public void WriteAttribute(int obj, int alid, string value, WeldSeqState state, Property property)
        {
            PropertyType type = ReadAttributeType(obj, alid);
            // If the decimal property is missing, dec stays 0, which means no scaling.
            int dec = 0;
            try { dec = ReadAttributeDecimal(obj, alid); }
            catch (ArcLinkError e) { }

            switch (type)
            {
                case PropertyType.Ascii:
                    this.WriteStringAttribute(obj, alid, value, state, property);
                    break;
                case PropertyType.Enumerated1:
                case PropertyType.Bitmap1:
                case PropertyType.Unsigned1:
                    // The text is scaled up by the decimal places before conversion. For example,
                    // "12.34" with dec = 2 is written as 1234. Convert throws when the result does
                    // not fit the target width.
                    this.WriteByteAttribute(obj, alid, Convert.ToByte((Convert.ToDouble(value) * Functions.powersOfTen[dec])), state, property);
                    break;
                case PropertyType.Enumerated2:
                case PropertyType.Bitmap2:
                case PropertyType.Unsigned2:
                    this.WriteShortAttribute(obj, alid, Convert.ToUInt16((Convert.ToDouble(value) * Functions.powersOfTen[dec])), state, property);
                    break;
                case PropertyType.Enumerated4:
                case PropertyType.Bitmap4:
                case PropertyType.Unsigned4:
                    this.WriteLongAttribute(obj, alid, Convert.ToUInt32((Convert.ToDouble(value) * Functions.powersOfTen[dec])), state, property);
                    break;
                case PropertyType.Boolean:
                    // For a boolean, "0" and "False" mean false, and any other text means true.
                    if (value == "0")
                        value = "False";
                    else if (value != "False")
                        value = "True";
                    this.WriteBooleanAttribute(obj, alid, Convert.ToBoolean(value), state, property);
                    break;
                case PropertyType.Float:
                    this.WriteFloatAttribute(obj, alid, Convert.ToSingle(value), state, property);
                    break;
                case PropertyType.Signed1:
                    // A signed value is range-checked at its own width and then sent as the raw
                    // two's-complement bits.
                    this.WriteByteAttribute(obj, alid, (byte)(Convert.ToSByte(Convert.ToDouble(value) * Functions.powersOfTen[dec])), state, property);
                    break;
                case PropertyType.Signed2:
                    this.WriteShortAttribute(obj, alid, (ushort)(Convert.ToInt16(Convert.ToDouble(value) * Functions.powersOfTen[dec])), state, property);
                    break;
                case PropertyType.Signed4:
                    this.WriteLongAttribute(obj, alid, (uint)(Convert.ToInt32(Convert.ToDouble(value) * Functions.powersOfTen[dec])), state, property);
                    break;
                default:
                    throw new ServerException(ServerError.Unknown);
            }
        }

        /// <summary>Writes the attribute (as a bool)</summary>
        public void WriteBooleanAttribute(int obj, object alid, bool value) { this.WriteBooleanAttribute(obj, Convert.ToInt32(alid), value, WeldSeqState.Idle, Property.Value); }
        /// <summary>Writes the attribute (as a bool)</summary>
        public void WriteBooleanAttribute(int obj, object alid, bool value, WeldSeqState state) { this.WriteBooleanAttribute(obj, Convert.ToInt32(alid), value, state, Property.Value); }

        /// <summary>Writes the attribute (as a bool)</summary>
        public void WriteBooleanAttribute(int obj, int alid, bool value, WeldSeqState state, Property property) { this.WriteByteAttribute(obj, alid, (byte)(value == false ? 0 : 1), state, property); }

        /// <summary>Writes the attribute (as a byte)</summary>
        public void WriteByteAttribute(int obj, object alid, byte value) { this.WriteByteAttribute(obj, Convert.ToInt32(alid), value, WeldSeqState.Idle, Property.Value); }
        /// <summary>Writes the attribute (as a byte)</summary>
        public void WriteByteAttribute(int obj, object alid, byte value, WeldSeqState state) { this.WriteByteAttribute(obj, Convert.ToInt32(alid), value, state, Property.Value); }

        /// <summary>Writes the attribute (as a byte)</summary>
        public void WriteByteAttribute(int obj, int alid, byte value, WeldSeqState state, Property property)
        {
            byte[] b = new byte[1];
            b[0] = value;
            this.ArcLinkTransaction(b, obj, Service.Write, (ushort)alid, property, state);
            this.CachedObjects?.GetObject(obj)?.UpdateCachedProperty(alid, (int)property, b);
        }

        /// <summary>Writes the attribute (as a ushort)</summary>
        public void WriteShortAttribute(int obj, object alid, ushort value) { this.WriteShortAttribute(obj, Convert.ToInt32(alid), value, WeldSeqState.Idle, Property.Value); }
        /// <summary>Writes the attribute (as a ushort)</summary>
        public void WriteShortAttribute(int obj, object alid, ushort value, WeldSeqState state) { this.WriteShortAttribute(obj, Convert.ToInt32(alid), value, state, Property.Value); }

        /// <summary>Writes the attribute (as a ushort)</summary>
        public void WriteShortAttribute(int obj, int alid, ushort value, WeldSeqState state, Property property)
        {
            byte[] b = new byte[2];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(value)), b, 2);
            this.ArcLinkTransaction(b, obj, Service.Write, (ushort)alid, property, state);
            this.CachedObjects?.GetObject(obj)?.UpdateCachedProperty(alid, (int)property, b);
        }

        /// <summary>Writes the attribute (as a uint)</summary>
        public void WriteLongAttribute(int obj, object alid, uint value) { this.WriteLongAttribute(obj, Convert.ToInt32(alid), value, WeldSeqState.Idle, Property.Value); }
        /// <summary>Writes the attribute (as a uint)</summary>
        public void WriteLongAttribute(int obj, object alid, uint value, WeldSeqState state) { this.WriteLongAttribute(obj, Convert.ToInt32(alid), value, state, Property.Value); }

        /// <summary>Writes the attribute (as a uint)</summary>
        public void WriteLongAttribute(int obj, int alid, uint value, WeldSeqState state, Property property)
        {
            byte[] b = new byte[4];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(value)), b, 4);
            this.ArcLinkTransaction(b, obj, Service.Write, (ushort)alid, property, state);
            this.CachedObjects?.GetObject(obj)?.UpdateCachedProperty(alid, (int)property, b);
        }

        /// <summary>Writes the attribute (as a float)</summary>
        public void WriteFloatAttribute(int obj, object alid, float value) { this.WriteFloatAttribute(obj, Convert.ToInt32(alid), value, WeldSeqState.Idle, Property.Value); }
        /// <summary>Writes the attribute (as a float)</summary>
        public void WriteFloatAttribute(int obj, object alid, float value, WeldSeqState state) { this.WriteFloatAttribute(obj, Convert.ToInt32(alid), value, state, Property.Value); }

        /// <summary>Writes the attribute (as a float)</summary>
        public void WriteFloatAttribute(int obj, int alid, float value, WeldSeqState state, Property property)
        {
            byte[] b = new byte[4];
            Array.Copy(BitConverter.GetBytes(value), b, 4);
            Functions.conv_endian(b, 4);
            this.ArcLinkTransaction(b, obj, Service.Write, (ushort)alid, property, state);
            this.CachedObjects?.GetObject(obj)?.UpdateCachedProperty(alid, (int)property, b);
        }

        /// <summary>Writes the attribute (as a string)</summary>
        public void WriteStringAttribute(int obj, object alid, string value) { this.WriteStringAttribute(obj, Convert.ToInt32(alid), value, WeldSeqState.Idle, Property.Value); }
        /// <summary>Writes the attribute (as a string)</summary>
        public void WriteStringAttribute(int obj, object alid, string value, WeldSeqState state) { this.WriteStringAttribute(obj, Convert.ToInt32(alid), value, state, Property.Value); }

        /// <summary>Writes the attribute (as a string)</summary>
        public void WriteStringAttribute(int obj, int alid, string value, WeldSeqState state, Property property)
        {
            // One byte is allocated per character, plus a NUL. With the default encoding this
            // assumes one byte per character.
            byte[] b = new byte[value.Length + 1];
            Array.Copy(Encoding.ASCII.GetBytes(value), b, value.Length);
            b[value.Length] = 0;
            this.ArcLinkTransaction(b, obj, Service.Write, (ushort)alid, property, state);
            this.CachedObjects?.GetObject(obj)?.UpdateCachedProperty(alid, (int)property, b);
        }


        /// <summary>Writes the attribute (as a string)</summary>
        public void WriteStringAttribute(int obj, int alid, string value, WeldSeqState state, Property property, Encoding encoding)
        {
            byte[] encoded = encoding.GetBytes(value);
            byte[] b = new byte[encoded.Length + 1];
            Array.Copy(encoded, b, encoded.Length);
            b[encoded.Length] = 0;
            this.ArcLinkTransaction(b, obj, Service.Write, (ushort)alid, property, state);
            this.CachedObjects?.GetObject(obj)?.UpdateCachedProperty(alid, (int)property, b);
        }


        #endregion
        #endregion

        #region to-be-implemented
        /// <summary>Fires when the session ID changes on the board</summary>
        public event EventHandler<int> SessionIDChanged;

        public string TrueIP { get { return this.trueIP; } set { this.trueIP = value; } }

        /// <summary>Determines if we're working through a local serial port</summary>
        public bool IsSerial { get; set; }

        /// <summary>Determines if logging is supported in the current context</summary>
        public bool SupportsLogging { get { return GARSAREX_Logger.LoggingSupported; } }


        /// <summary>Pauses keepalive during certain operations where we might go offline for a second or so.
        /// Only used internally, don't foreget to set back to false when you're done!</summary>
        public bool PauseKeepAlive { get; set; }

        /// <summary>Pauses autoreconnect during certain operations where we might go offline for a second or so.
        /// Only used internally, don't foreget to set back to false when you're done!</summary>
        public bool PauseAutoReconnect { get; set; }

        /// <summary>Determines if AutoReconnect is on or off.</summary>
        public bool AutoReconnect { get; set; }

        public bool AutoReconnectIsEnabled { get; private set; }

        /// <summary>Determines if the connection is active and conncected to something</summary>
        public virtual bool Connected
        {
            get
            {
                // The local flag is checked first, so a link that was never connected skips the
                // probe read. Otherwise a live VendorID read must succeed.
                lock (this.connectFlagSyncRoot)
                {
                    if (!this.connected) return false;
                }

                try
                {
                    this.ReadShortAttribute(0, ArcLink.Attributes.General.VendorID, true);
                }
                catch { return false; }

                return true;
            }
        }

        protected void SetConnected(bool yesno)
        {
            this.connected = yesno;                
        }

        /// <summary>
        /// Gets the address of the module. 
        /// </summary>        
        public virtual string Address { get { return ""; } }

        /// <summary>
        /// Gets and sets the serial port name.
        /// </summary>
        public string ComPortName { get; protected set; }
        
        protected int timeout = 1000;
        /// <summary>Gets and sets the timeout for each transmit event</summary>
        public virtual int Timeout { 
            get { return timeout; }
            // Timeouts below 10 ms are raised to 10.
            set { timeout = Math.Max(10, value); }
        }

        protected int canTimeout = 10;
        /// <summary>Retransmit timeout value for CAN.  This could be fairly low
        /// as CAN is very fast.</summary>
        public virtual int CANTimeout
        {
            get { return this.canTimeout; }
            set
            {
                // Values below 1 are ignored. Accepted values set isNewHat.
                if (value >= 1)
                {
                    this.canTimeout = value;
                    this.isNewHat = true;
                }
            }
        }

        protected int canTimeoutAction = 100;
        public virtual int CANTimeoutAction
        {
            get { return this.canTimeoutAction; }
            set
            {
                // Values below 5 are ignored. Accepted values set isNewHat.
                if (value >= 5)
                {
                    this.canTimeoutAction = value;
                    this.isNewHat = true;
                }
            }
        }

        /// <summary>
        /// Returns the module manager, or creates a new module manager if none currently exists
        /// </summary>
        public GARSAREXModuleManager ModuleManager
        {
            get
            {
                // The manager is created on first use and then reused for the life of the
                // connection. This creation is not locked.
                if (this._moduleManager == null)
                    this._moduleManager = new GARSAREXModuleManager(this);
                return this._moduleManager;
            }
        }
        #endregion

        #region default prompts
        private static bool DefaultUserConfirmingPrompt(string message = "")
        {
            return false;
        }

        private static void DefaultUserMessagingPrompt(string message = "")
        {
        }

        private static string DefaultFormSelectingIPPort(GARSAREX_Connection conn)
        {
            return string.Empty;
        }

        private static string DefaultSelectPort(List<string> ports)
        {
            return string.Empty;
        }
        #endregion

        #region private data for properties
        private string trueIP = "";

        protected GARSAREX_Logger logger = new GARSAREX_Logger();
        #endregion

        #region private copies of public data
        protected int numDataPoints = 100;
        #endregion

        #region configuration
        public int AutoReconnectAttempts { get; set; } = 5;

        public bool SaveConnectPropertiesToRegistry = true;
        #endregion

        #region utils

        #region Protocol stat counters
        protected object connectionSyncRoot = new object();
        protected object attributeCacheSyncRoot = new object();
        protected object connectFlagSyncRoot = new object();

        public enum ResponseListType
        {
            Read = 0,
            Write = 1,
            Action = 2,
            CANRead = 3,
            CANWrite = 4,
            CANAction = 5,
            MaxTypes = 6
        }

        /// <summary>Turns the collection of response time statistics on or off.</summary>
        public virtual bool EnableStatistics
        {
            get { return this.enableStats; }
            set
            {
                bool oldValue = this.enableStats;
                this.enableStats = value;
                if (oldValue != this.enableStats)
                {
                    this.logger.LogDebug("EnableStatistics>Changed to " + this.enableStats.ToString());
                    this.InitializeStatistics();
                }
            }
        }

        /// <summary>Clears the statistics whenever the connection is reset.</summary>
        public virtual bool AutoClearStatsOnReconnect
        {
            get { return this.autoClearStats; }
            set { this.autoClearStats = value; }
        }

        public virtual long TotalNumberRetries
        {
            get { return this.statNumRetries; }
        }

        public void ClearStatistics(bool clearReconnects = false)
        {
            try
            {
                lock (this.connectFlagSyncRoot)
                {
                    if (clearReconnects)
                        this.numConnects = 0;
                    this.statNumRetries = 0;
                }
                this.InitializeStatistics();
            }
            catch (Exception e)
            {
                this.logger.LogDebug("ClearStatistics> " + e.Message);
            }
        }

        public string GetStatistics(ResponseListType respType)
        {
            string ret = "";
            try
            {
                lock (this.connectFlagSyncRoot)
                {
                    if (this.enableStats)
                    {
                        int idx = (int)respType;
                        if (idx >= 0 && idx < (int)ResponseListType.MaxTypes)
                            ret = "Avg= " + string.Format("{0:N3} ms ", this.avgStatsList[idx].AverageMilliseconds()) + 
                                "Max= " + string.Format("{0:N2} ms", this.avgStatsList[idx].MaxMilliseconds());
                    }
                    else
                        ret = "Statistics not enabled";
                }
            }
            catch (Exception e)
            {
                this.logger.LogDebug("GetStatistics> " + e.Message);
            }
            return ret;
        }

        public void InitializeStatistics()
        {
            try
            {
                lock (this.connectFlagSyncRoot)
                {
                    if (this.enableStats)
                    {
                        this.avgStatsList = new AvgResponseList[(int)ResponseListType.MaxTypes];
                        for (int i = 0; i < (int)ResponseListType.MaxTypes; i++)
                            this.avgStatsList[i] = new AvgResponseList(this, this.numDataPoints);
                    }
                    else
                        this.avgStatsList = null;
                }
            }
            catch (Exception e)
            {
                this.logger.LogDebug("InitializeStatistics> " + e.Message);
            }
        }

        public void SetCANObjects(List<bool> listCANObjects)
        {
            try
            {
                lock (this.connectFlagSyncRoot)
                {
                    this.listOfCANObjects = listCANObjects;
                }
            }
            catch (Exception e)
            {
                this.logger.LogDebug("SetCANObjects> " + e.Message);
            }
        }

        protected AvgResponseList GetRespList(ArcLink.Service respType, int obj)
        {
            AvgResponseList list = null;
            try
            {
                if (!this.enableStats)
                    return list;

                lock (this.connectFlagSyncRoot)
                {
                    // The object is looked up in the CAN list to choose the CAN or direct buckets.
                    // An unset list or an object out of range gives null through the catch, so no
                    // statistic is recorded.
                    if (this.listOfCANObjects[obj])
                    {
                        if (respType == ArcLink.Service.Read)
                            list = this.avgStatsList[(int)ResponseListType.CANRead];
                        else if (respType == ArcLink.Service.Write)
                            list = this.avgStatsList[(int)ResponseListType.CANWrite];
                        else if (respType == ArcLink.Service.Action)
                            list = this.avgStatsList[(int)ResponseListType.CANAction];
                    }
                    else if (respType == ArcLink.Service.Read)
                        list = this.avgStatsList[(int)ResponseListType.Read];
                    else if (respType == ArcLink.Service.Write)
                        list = this.avgStatsList[(int)ResponseListType.Write];
                    else if (respType == ArcLink.Service.Action)
                        list = this.avgStatsList[(int)ResponseListType.Action];
                }
            }
            catch { }
            return list;
        }

        public virtual int NumberReconnects
        {
            get { return this.numConnects; }
        }

        /// <summary>
        /// Maximum number of transmit packets to use for communication statistics.
        /// 100 is default.  
        /// </summary>
        public virtual int DataPointsToAverage
        {
            get { return this.numDataPoints; }
            set
            {
                int oldValue = this.numDataPoints;
                this.numDataPoints = value;
                if (this.numDataPoints != oldValue)
                {
                    try
                    {
                        lock (this.connectFlagSyncRoot)
                        {
                            this.InitializeStatistics();
                        }
                    }
                    catch (Exception e)
                    {
                        this.logger.LogDebug("DataPointsToAverage> " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Ring buffer of response times used for the communication statistics.
        /// </summary>
        protected class AvgResponseList
        {
            private List<long> samples;
            private int currentIdx;
            private int full;
            private int numberSamples = 100;

            public AvgResponseList(GARSAREX_Connection cnx, int numSamples)
            {
                if (numSamples <= 0)
                {
                    cnx.logger.LogDebug("AvgResponseList>c'tor>numSamples can't be negative or 0. Defaulting to 100!");
                    numberSamples = 100;
                }
                else
                    numberSamples = numSamples;
                samples = new List<long>(numberSamples);
                for (int i = 0; i < numberSamples; i++)
                    samples.Add(0);
            }

            public void Add(long ticks)
            {
                // This ring buffer overwrites the oldest sample once it is full, and full counts
                // how many times it has wrapped.
                if (currentIdx >= samples.Count)
                {
                    full++;
                    currentIdx = 0;
                }
                samples[currentIdx] = ticks;
                currentIdx++;
            }

            public void Clear()
            {
                if (samples != null)
                    samples.Clear();
                currentIdx = 0;
                full = 0;
                samples = new List<long>(numberSamples);
                for (int i = 0; i < numberSamples; i++)
                    samples.Add(0);
            }

            public double AverageTicks()
            {
                double sum = 0;
                if (samples.Count == 0)
                    return sum;
                // Before the first wrap, only the samples written so far are averaged. After it,
                // every slot is. For example, three samples of 10, 20 and 30 give 20.
                if (currentIdx == 0 && full == 0)
                    return sum;

                for (int i = 0; i < samples.Count; i++)
                {
                    if (full < 1)
                    {
                        if (currentIdx > 0)
                        {
                            if (i >= currentIdx)
                                break;
                            sum += samples[i];
                        }
                        else
                            return 0;
                    }
                    else
                        sum += samples[i];
                }

                if (full < 1)
                    return sum / currentIdx;
                return sum / samples.Count;
            }

            public double MaxTicks()
            {
                double max = 0;
                if (samples.Count == 0)
                    return max;
                for (int i = 0; i < samples.Count; i++)
                    if (samples[i] > max)
                        max = samples[i];
                return max;
            }

            public double AverageMilliseconds()
            {
                // Samples are in ticks of 10,000 per millisecond. For example, 25,000 ticks is 2.5
                // ms.
                return AverageTicks() / 10000;
            }

            public double MaxMilliseconds()
            {
                return MaxTicks() / 10000;
            }
        }
        #endregion
        #endregion

        /// <summary>Provided by the form calling us as a prompt routine
        /// responsible for confirming a request with the user.  For example,
        /// when resetting all modules, we need to make sure the user really wants to
        /// blow everything away.
        /// This will be set to the Default..(stub) function which returns false
        /// until another is given. </summary>
        public UserConfirmPrompt UserConfirmingPrompt = new UserConfirmPrompt(DefaultUserConfirmingPrompt);
        public delegate bool UserConfirmPrompt(string message);

        /// <summary>
        /// Provided by the form calling us as a prompt routine responsible for 
        /// showing a message to the user.  For example, when resetting all the modules, 
        /// putting up messages saying that the module is being reset might be useful to the user.  
        /// 
        /// This will be set to the Default..(stub) function which does 
        /// nothing until another is given.
        /// </summary>
        public UserMessagePrompt UserMessagingPrompt = new UserMessagePrompt(DefaultUserMessagingPrompt);
        public delegate void UserMessagePrompt(string message);

        public Func<List<string>, string> SelectPort = DefaultSelectPort;


        protected bool UseSessions = true;
        protected int? SessionId = 0;
        protected bool SupportsSessionId = true;

        string TargetAddress = string.Empty;

        /// <summary>
        /// This constructor creates the connection instance, optionally with the keep-alive
        /// and auto-reconnect mechanisms turned on.
        /// </summary>        
        public GARSAREX_Connection(bool keepAlive = false, bool autoReconnect = false)
        {
            this.attributeCache = new System.Collections.Generic.List<CachedAttribute>();
            
            this.CachedObjects = new GARSAREXObjectList(this);
            this.keepAlive = keepAlive;
            this.AutoReconnect = autoReconnect;
            this.logger.LogInfo("--------------------------------------------------------");
            this.logger.LogInfo("Connection created.");
        }

        /// <summary>
        /// This turns on or off the GARSAREX Cache.  If memory gets tight please turn it off....
        /// It significantly speeds up connection setup time, and some higher-level function
        /// calls... but if all you do is one connection command at a time, the GARSAREX Cache
        /// makes you have extra overhead.
        /// </summary>
        /// <param name="on"> Setting this to TRUE rebuilds the object cache and, if supported, starts
        /// monitoring the session ID.  Setting this to FALSE drops the object cache and stops the monitoring. </param>
        /// <param name="monitorSessionId"> whether to start the session ID monitoring thread </param>
        public void TurnOnGARSAREXCache(bool on, bool monitorSessionId = true)
        {
            this.UseGARSAREXCache = on;

            if (UseGARSAREXCache)
            {
                this.logger.LogDebug("Turn ON GARSAREX Caching");
          
                GARSAREXResetObjectList();
                
                if (!monitorSessionId)
                    return;

                
                // The flag stops any earlier monitor thread, which checks it every 500 ms, before
                // a new thread starts.
                sessionThreadKaput = true;
                Thread.Sleep(1000);
                SupportsSessionId = IsSessionIdSupported();
                if (SupportsSessionId)
                {
                    TargetAddress = Address;
                    sessionThreadKaput = false;
                    sessionThread = new Thread(new ParameterizedThreadStart(this.MonitorSessionID));
                    sessionThread.Start();
                }
            }
            else
            {
                this.logger.LogDebug("Turn OFF GARSAREX Caching");

                // The monitor rebuilds a missing list, so it stops with the cache.
                StopSessionMonitoring();
                GARSAREXDestroyObjectList();
            }                       
        }

        public bool IsSessionIdSupported()
        {
            try
            {
                //don't know max len of the return
                this.SessionId = BitConverter.ToInt32(this.ServerTransaction(null, ServerCommands.GetSessionID), 0);
                this.logger.LogDebug("SessionId is supported");
                return true;
            }
            catch 
            {
                this.logger.LogDebug("SessionId not supported");
            }
            return false;
        }

        private void MonitorSessionID(object obj)
        {
            this.logger.LogDebug("MonitorSessionID");

            while (!this.sessionThreadKaput)
            {
                // The monitor polls about every 10 s, as twenty 500 ms sleeps, and each sleep
                // checks for a stop request.
                for (int i = 0; i < 20; i++ )
                {
                    Thread.Sleep(500);
                    if (sessionThreadKaput)
                        break;
                }


                if (this.connected && !this.sessionThreadKaput)
                {
                    try
                    {
                        //don't know max len of the return
                        int sid = System.BitConverter.ToInt32(this.ServerTransaction(null, ServerCommands.GetSessionID), 0);
                        if (this.SessionId != sid)
                            this.logger.LogDebug(string.Format("Session ID = {0}", sid));

                        // The cache is rebuilt only when the session ID or the target address has
                        // changed, or when the cache is missing.
                        if (this.SessionId == sid && TargetAddress == Address && CachedObjects != null)
                            continue;
                        
                        this.logger.LogDebug(string.Format("Session ID changed from {0} to {1}", this.SessionId, sid));
                        lock (this.connectionSyncRoot)
                        {
                            GARSAREXResetObjectList();
                        }
                        this.SessionId = sid;

                        OnSessionIDChanged();
                        CachedObjects.SessionCount++;
                        TargetAddress = Address;
                    }
                    catch { }
                }
            }

            this.logger.LogDebug("Session ID thread kaput");
        }

        /// <summary>
        /// This is the destructor.  It destroys the GARSAREX cache and closes the connection
        /// to the GARSAREX server when called
        /// </summary>
        ~GARSAREX_Connection()
        {
            this.logger.LogDebug("GARSAREX_Connection destructor");

            sessionThreadKaput = true;
            autoReconnectKaput = true;
            keepAliveKaput = true;
            Disconnect();

            GARSAREXDestroyObjectList();
        }

        public void Connect()
        {
            Connect(null);
        }

        /// <summary>
        /// Marks the connection as connected and starts the auto-reconnect and keep-alive threads if they are turned on.
        /// </summary>
        /// <param name="portName">the port or address to connect to</param>
        /// <param name="reset">whether this connect is part of a reset</param>
        public virtual void Connect(string portName, bool reset = false)
        {
            lock (this.connectFlagSyncRoot)
            {
                this.SetConnected(true);
                this.logger.LogDebug("Connected to " + this.Address);
                // Only one auto-reconnect thread runs at a time. The thread sets
                // AutoReconnectIsEnabled itself once it starts.
                if (this.AutoReconnect && !this.AutoReconnectIsEnabled)
                {
                    this.autoReconnectKaput = false;
                    new Thread(new ThreadStart(this.AutoReconnectThread)).Start();
                }

                if (this.keepAlive)
                {
                    // A keep-alive thread that is still running is told to stop and given 1 s to
                    // notice before the new one starts.
                    if (!this.keepAliveKaput)
                    {
                        this.keepAliveKaput = true;
                        Thread.Sleep(1000);
                    }
                    this.keepAliveKaput = false;
                    new Thread(new ThreadStart(this.KeepAliveThread)).Start();
                }
            }

        }

        /// <summary>
        /// This closes the server socket/port/connection.  If you don't close the socket/com port/server connection
        /// before program shutdown, a BSOD can occur!!!
        /// </summary>
        public virtual void Disconnect(bool reset = false)
        {
            this.ClearAttributeCache();

            lock (this.connectFlagSyncRoot)
            {
                if (this.connected)
                    this.logger.LogDebug("Disconnected from " + this.Address);
                this.SetConnected(false);                
            }

            try
            {
                // A disconnect that is part of a reset leaves the session and keep-alive threads
                // running.
                if (!reset)
                {
                    this.logger.LogDebug("Disconnect and stop session thread");
                    sessionThreadKaput = true;
                    keepAliveKaput = true;
                }
                GARSAREXDestroyObjectList();
            }
            catch { }
        }

        public virtual void ResetConnection ()
        {
            this.ClearAttributeCache();
            if (autoClearStats) this.ClearStatistics();
        }


        #region delegates and events for server END transactions
        public enum GARSAREXFileOpenError
        {
            FILE_OPEN_FORMAT = 128,
            FILE_OPEN_OPEN,
            FILE_OPEN_PASSWORD,
            FILE_OPEN_FILE_TYPE,
            FILE_OPEN_DEST_ADDR,
            FILE_OPEN_FIT,
            FILE_OPEN_DEVICE,
            FILE_OPEN_USED,
            FILE_OPEN_BOOT,
            FILE_OPEN_ERASING            
        }
        #endregion

        #region delegates and events for server transactions
        public virtual byte[] ArcLinkTransaction(byte[] inBytes, int obj, ArcLink.Service service, ushort id,
            ArcLink.Property property, ArcLink.WeldSeqState state)
        {
            return null;
        }

        // returns null if it's rejected
        public virtual byte[] ServerTransaction(byte[] inBytes, ServerCommands command)
        {
            return null;
        }
        #endregion

        #region attribute cache utils
        /// <summary>Clears the attribute cache</summary>
        public void ClearAttributeCache()
        {
            lock (this.attributeCacheSyncRoot)
                this.attributeCache.Clear();
        }
        #endregion  
        
        #region Server commands necessary for some, but not all, connections
        #region data-reading conjunctions
        /// <summary>
        /// Determines if the attribute exists.  This will return true if the attribute exists
        /// Please keep in mind that this tests the attribute valid on the CURRENT firmware version, and
        /// that results can differ depending on the current bootstrap state of the module, the
        /// language setting of the module.  This exists as a way to determine feature sets
        /// of a module.
        /// </summary>        
        public bool AttributeExists(int obj, object alid)
        {
            try
            {
                this.ReadAttribute(obj, alid);
            }
            catch (ArcLinkError e)
            {
                if (e.error == ArcLink.ErrorCode.AttributeNotFound)                                    
                    return false;
                else
                    throw e;
            }
            catch (Exception e) { throw e; }
            return true;
        }

        public virtual void StartWeldDaqStream(int obj, int dataId, WeldDaq.WeldDaqDataDelegate recvData)
        {
        }

        public virtual void StopWeldDaqStream()
        {
        }
        #endregion

        #region alix list utils
        /// <summary>
        /// sets the cached list of modules to empty (inits the cache)
        /// </summary>
        public void GARSAREXDestroyObjectList()
        {
            this.logger.LogDebug("GARSAREXDestroyObjectList()");
            this.CachedObjects = null;
        }

        /// <summary>
        /// resets the objectlist to the current system
        /// </summary>
        /// <param name="forceReset"> not used </param>
        public void GARSAREXResetObjectList(bool forceReset=false)
        {
            this.logger.LogDebug("GARSAREXResetObjectList()");

            if (this.CachedObjects != null)
                this.CachedObjects.ResetCount++;
            
            this.CachedObjects = null;
            this.CachedObjects = new GARSAREXObjectList(this);
            this.CachedObjects.ResetObjectList();
        }
        #endregion
        #endregion

        protected virtual void OnSessionIDChanged()
        {
            if(this.SessionId != null)
                this.SessionIDChanged?.Invoke(this, (int)this.SessionId);
        }

        private void KeepAliveThread()
        {
            this.logger.LogDebug("KeepAlive starting...");
            while (!keepAliveKaput)
            {
                try
                {
                    Thread.Sleep(1000);

                    if (this.PauseKeepAlive)
                        continue;
                    
                    try
                    {
                        // check and see if we're offline
                        this.ReadShortAttribute(0, ArcLink.Attributes.General.VendorID, true);
                    }
                    catch
                    {
                        this.logger.LogDebug("KeepAlive: Disconnected!");
                        continue;
                    }
                }
                catch (Exception e)
                {
                    logger.LogDebug(string.Format("KeepAlive exception: {0}", e));
                }
            }
            logger.LogDebug("KeepAlive stopped.");
        }

        private void AutoReconnectThread()
        {
            this.logger.LogDebug("AutoReconnect starting...");
            this.AutoReconnectIsEnabled = true;
            while (!autoReconnectKaput)
            {
                try
                {
                    Thread.Sleep(1000);

                    if (this.PauseAutoReconnect)
                        continue;

                    if (!Connected)
                    {
                        logger.LogDebug("AutoReconnect: Disconnected...Reconnect.");
                        Reconnect();
                        // If reconnecting fails, auto-reconnect stops for good until the next
                        // Connect starts it again.
                        if (!Connected) break;
                    }
                }
                catch (Exception e)
                {
                    logger.LogDebug(string.Format("AutoReconnect exception: {0}", e));
                }
            }
            this.AutoReconnectIsEnabled = false;
            logger.LogDebug("AutoReconnect stopped.");
        }

        protected virtual void Reconnect()
        {
            int attempt = 0;
            // There are up to AutoReconnectAttempts tries, 5 by default, with no delay between
            // them.
            while (attempt++ < AutoReconnectAttempts)
            {
                try
                {
                    logger.LogDebug(string.Format("Attempting reconnect {0}...", attempt));
                    Connect();
                }
                catch (Exception e)
                {
                    logger.LogError(string.Format("Reconnect attempt {0} failed, {1}", attempt, e.Message));
                    continue;
                }
                break;
            }
        }

        public void StopSessionMonitoring()
        {
            this.logger.LogDebug("StopSessionMonitoring");
            sessionThreadKaput = true;            
        }


        /// <summary>
        /// For Listing com ports for the MessagingServer only!  If for some reason
        /// the com port is an otherwise unusable disk, the com port will CRASH your computer!
        /// </summary>
        public virtual string[] GetPortList()
        {
            byte[] inBytes = this.ServerTransaction(null, ServerCommands.ListPorts);
            int place = 0;
            ushort numberOfComPorts = Functions.conv_endian(BitConverter.ToUInt16(inBytes, place)); place += 2;
            // Each port entry is 16 bytes, and its name is the 8 bytes at offset 8. An empty or
            // short list is rejected as invalid.
            if (numberOfComPorts == 0 || (numberOfComPorts * 16) > (inBytes.Length - 2))
                throw new ServerException(ServerError.DataFormatInvalid);
            string[] ret = new string[numberOfComPorts];
            for (int i = 0; i < numberOfComPorts; i++)
            {
                ret[i] = Encoding.ASCII.GetString(inBytes, place + i * 16 + 8, 8); // throws null-terminated ASCII strings
                int ix = ret[i].IndexOf('\0');
                if (ix >= 0)
                    ret[i] = ret[i].Substring(0, ix);
            }

            return ret;
        }

        public void AcquirePort(string portName)
        {
            byte[] outBytes = new byte[10];
            outBytes[0] = 0;
            // The port name starts at byte 1 and must be 9 characters or fewer to fit the 10-byte
            // payload.
            Array.Copy(Encoding.ASCII.GetBytes(portName), 0, outBytes, 1, portName.Length);
            ServerTransaction(outBytes, ServerCommands.AcquirePortByName);
        }

        public void ReleasePort() { ServerTransaction(null, ServerCommands.ReleasePort); }
        public void SetRemoteWatchdogTimeout(int seconds)
        {
            byte[] outBytes = new byte[4];
            // The watchdog is sent in units of 10 ms. For example, 5 s is sent as 500.
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)(seconds * 100))), 0, outBytes, 0, 4);
            ServerTransaction(outBytes, ServerCommands.SetWatchdogTimeout);
        }


        public List<EventLogEntry> ReadEventLog(int obj)
        {
            byte[] outBytes = new byte[3];
            outBytes[0] = 0;
            outBytes[1] = 0;
            outBytes[2] = 0;
            byte[] inBytes = this.Action(obj, ArcLink.Actions.General.ReadEventLog, outBytes);            
            // Event log entries are 10 bytes each, and any leftover bytes at the end are ignored.
            int numEntries = inBytes.Length / EventLogEntry.SizeInBytes;
            List<EventLogEntry> rs = new List<EventLogEntry>();
            int ptr = 0;
            for (int i = 0; i < numEntries; i++)
            {
                rs.Add(new EventLogEntry(inBytes, ptr));
                ptr += EventLogEntry.SizeInBytes;
            }
            return rs;
        }

        public void ClearEventLog(int obj)
        {
            byte[] outBytes = new byte[3];
            outBytes[0] = 0;
            outBytes[1] = 0;
            // The third byte selects clearing instead of reading, using the same action.
            outBytes[2] = 1;
            this.Action(obj, ArcLink.Actions.General.ReadEventLog, outBytes);          
        }

        public List<FatalLogEntry> ReadFatalLogFull(int obj)
        {
            List<FatalLogEntry> freshFataLogEnties = new List<FatalLogEntry>();
            uint address = 0, size = 0;
            this.GetFirmwareAddress(obj, ArcLink.FirmwareFileType.FatalLog, ref address, ref size);
            if (address > 0 && size > 0)
            {
                // Fatal records are 0x200 bytes each. The first record number of 0xFFFFFFFF, which
                // is the value of erased flash, ends the list.
                int numFatals = (int)size / FatalLogEntry.SizeInBytes;
                for (int i = 0; i < numFatals; i++)
                {
                    byte[] inBytes = this.ReadMemory(obj, (uint)(address + i * FatalLogEntry.SizeInBytes), FatalLogEntry.SizeInBytes);
                    uint recNum = BitConverter.ToUInt32(inBytes, 0);
                    if (recNum == 0xffffffff) break;
                    freshFataLogEnties.Add(new FatalLogEntry(inBytes, 0));
                }
            }
            return freshFataLogEnties;
        }

        public List<UInt16> ReadFatalLogLight(int obj)
        {
            List<UInt16> ret = new List<UInt16>();
            uint address = 0, size = 0;
            this.GetFirmwareAddress(obj, ArcLink.FirmwareFileType.FatalLog, ref address, ref size);
            if (address > 0 && size > 0)
            {
                int numFatals = (int)size / FatalLogEntry.SizeInBytes;
                for (int i = 0; i < numFatals; i++)
                {
                    uint recNum = this.ReadMemoryLong(obj, (uint)(address + i * FatalLogEntry.SizeInBytes));
                    if (recNum == 0xffffffff) break;
                    ret.Add((ushort)(recNum & 0xffff));
                }
            }
            return ret;
        }

        public void ClearFatalLog(int obj, bool waitForBootExit = true)
        {
            ClearFatalLog(obj, ArcLink.Attributes.General.Bootstrap, waitForBootExit);
        }

        public void ClearFatalLog(int obj, object bootstrapAttrID, bool waitForBootExit = true)
        {
            // An empty fatal log means no bootstrap is needed, so the module stays online.
            if (this.ReadFatalLogLight(obj).Count == 0) 
                return;
            int objCopy = obj;
            // This works on a copy, so the caller's object number is not changed if the module
            // comes back under a different number.
            this.ModuleBootstrap(ref objCopy, true, bootstrapAttrID, false, null, 15000, true);
            uint address = 0, size = 0;
            this.GetFirmwareAddress(objCopy, ArcLink.FirmwareFileType.FatalLog, ref address, ref size);
            if (address > 0 && size > 0)
            {
                // Opening a download over the fatal-log region erases it. No data is sent, and the
                // module is taken out of bootstrap, waiting for it when waitForBootExit is set.
                this.DownloadOpen(objCopy, address, size, 0x01);
                this.ModuleBootstrap(ref objCopy, false, bootstrapAttrID, false, null, 15000, waitForBootExit);
            }
        }

        public static long readTickCount = 0;
        public static long readHitCount = 0;
        public static long readCacheCount = 0;
        public static Stopwatch readLapsTick = new Stopwatch();
    }
}
