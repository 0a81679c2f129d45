/*
 * Represents one addressable object in an ArcLinkXT mapper. It builds a table of network status
 * and configuration attributes, most of which are read through callbacks that query the owning
 * ArcLinkXTMapper each time they are read. It also answers action requests. DoAction first offers
 * each request to the OnAction event. Only when that yields null does it apply built-in handling
 * for a few action IDs, which parse fixed byte positions after RequireBytes has checked the
 * length. Action 0x000B appends COS_ITEM records to COS_Items, and two other actions write
 * FloatAttribute entries with ALIDs 31024 or 31032 when the attribute list holds them.
 */
using System;
using System.Collections.Generic;
using GARSAREX.ArcLink;
using static GARSAREX.ArcLink.Attributes;
using System.Collections.ObjectModel;

namespace GARSAREX.ArcLinkXT
{


    /// <summary>
    /// Class to contain a class of ArcLinkXT Objects
    /// </summary>
    public class ArcLinkXTObject
    {



        /// <summary>
        /// Signature for custom action handlers; a handler that returns null lets DoAction fall
        /// through to its built-in handling for the same action ID.
        /// </summary>
        public delegate byte[] ActionHandler(ushort actionID, byte[] inBytes, int offset, int count);

        /// <summary>
        /// Change-of-state records appended by action 0x000B; every request adds a new entry, even
        /// if an identical one is already present.
        /// </summary>
        public Collection<COS_ITEM> COS_Items = new Collection<COS_ITEM>();

        /// <summary>
        /// Because this is a multicast delegate, DoAction sees only the return value of the last
        /// subscribed handler.
        /// </summary>
        public event ActionHandler OnAction;

        public ArcLinkXTMapper Owner { get; private set; }
        /// <summary>
        /// Searched linearly by ALID, so when two entries share an ALID, the one added first is the
        /// one FindAttribute returns.
        /// </summary>
        public List<ArcLinkXTAttribute> attributes;
        public List<byte> myGroups;
        /// <summary>
        /// Reported in every ArcLinkError this class throws, so errors carry the object's address.
        /// </summary>
        public int objAddress;
        public GARSAREX_ALXTConnection cnx { get; private set; }

        /// <summary>
        /// Walks the attribute list in insertion order and stops at the first entry whose ALID
        /// equals the enum value cast to ushort; returns null when none matches, so callers must
        /// check before use.
        /// </summary>
        public ArcLinkXTAttribute FindAttribute(GARSAREX.ArcLink.Attributes.General alid)
        {

            ArcLinkXTAttribute retVal = null;
            for (int i = 0; i < this.attributes.Count; i++)
            {
                if (this.attributes[i].ALID == (ushort)alid)
                {
                    retVal = this.attributes[i];
                    break;
                }
            }

            return retVal;


        }

        /// <summary>
        /// Reported as the Class ID (ALID 4) unless the owner is in bootstrap, and also the value
        /// actions 0x214 and 0x217 compare against.
        /// </summary>
        public ObjectClass objClass = ObjectClass.Robot;
        public string className = "My Object";
        /// <summary>
        /// All bits set by default (255), matching the default given to the Ready Status attribute
        /// below.
        /// </summary>
        public byte ReadyStatus = 0b1111_1111;
        public byte ClassType = 1;

        /// <summary>
        /// Builds the standard attribute table in ascending ALID order. The read callbacks capture
        /// Owner and this, so each read returns the current value, not a snapshot taken at
        /// construction.
        /// </summary>
        public ArcLinkXTObject(ArcLinkXTMapper owner)
        {
            this.Owner = owner;
            this.cnx = new GARSAREX_ALXTConnection(this);
            attributes = new List<ArcLinkXTAttribute>();
            myGroups = new List<byte>();
            COS_Items.Clear();


            #region MAKE ATTRIBUTES
            ByteAttribute BA;
            ShortAttribute SA;
            AsciiAttribute AA;

            SA = new ShortAttribute(0, PropertyType.Unsigned2, "Vendor ID", 1, 0, 65535, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            SA.OnReadValue += (state) =>
            {
                return Owner.VendorID;
            };
            this.attributes.Add(SA);

            AA = new AsciiAttribute(1, "Vendor Name", "", Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            AA.OnReadValue += () => {
                return Owner.VendorName;
            };
            this.attributes.Add(AA);

            AA = new AsciiAttribute(2, "Module Model Number", "", Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            AA.OnReadValue += () =>
            {
                return Owner.ModuleModelNumber;
            };
            this.attributes.Add(AA);

            AA = new AsciiAttribute(3, "Module Model Name", "", Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            AA.OnReadValue += () =>
            {
                return Owner.ModuleModelName;
            };
            this.attributes.Add(AA);

            SA = new ShortAttribute(4, PropertyType.Unsigned2, "Class ID", 100, 0, 65535, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            // While Owner.Bootstrap is true, reads report 65534 instead of the real class; once
            // bootstrap is cleared through ALID 24, objClass is reported again.
            SA.OnReadValue += (state) =>
            {
                if (Owner.Bootstrap)
                {
                    return 65534;
                }
                return (ushort)this.objClass;
            };
            this.attributes.Add(SA);

            AA = new AsciiAttribute(5, "Class Name", "", Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            AA.OnReadValue += () =>
            {
                return this.className;
            };
            this.attributes.Add(AA);

            this.attributes.Add(new ShortAttribute(6, PropertyType.Unsigned2, "Class Revision", 1, 0, 65535, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus));
            BA = new ByteAttribute(7, PropertyType.Bitmap1, "Class Type", 2, 0, 255, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            BA.OnReadValue += (state) =>
            {
                return this.ClassType;
            };
            this.attributes.Add(BA);

            this.attributes.Add(new ByteAttribute(8, PropertyType.Bitmap1, "Group Switch Settings", 0, 0, 15, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus));
            this.attributes.Add(new ByteAttribute(9, PropertyType.Unsigned1, "Instance Switch Settings", 0, 0, 255, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus));
            BA = new ByteAttribute(10, PropertyType.Bitmap1, "Group Assignments", 0, 0, 15, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkConfig);
            BA.OnReadValue += (state) =>
            {
                return Owner.GroupAssignments;
            };
            this.attributes.Add(BA);

            BA = new ByteAttribute(11, PropertyType.Bitmap1, "Instance Assignments", 0, 0, 255, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkConfig);
            BA.OnReadValue += (state) =>
            {
                return Owner.InstanceAssignments;
            };
            this.attributes.Add(BA);

            this.attributes.Add(new ShortAttribute(12, PropertyType.Unsigned2, "ArcLink Revision", 1, 0, 65535, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus));
            BA = new ByteAttribute(13, PropertyType.Bitmap1, "Ready Status", 255, 0, 255, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            BA.OnReadValue += (state) =>
            {
                return ReadyStatus;
            };
            this.attributes.Add(BA);

            BA = new ByteAttribute(14, PropertyType.Bitmap1, "Fault Status", 0, 0, 255, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            BA.OnReadValue += (state) =>
            {
                return FaultStatus;
            };
            this.attributes.Add(BA);

            SA = new ShortAttribute(16, PropertyType.Unsigned2, "Silicon Serial Number", 12345, 0, 65535, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            SA.OnReadValue += (state) =>
            {
                return Owner.SiliconSerialNumber;
            };
            this.attributes.Add(SA);

            BA = new ByteAttribute(17, PropertyType.Unsigned1, "Number of Embedded Objects", 1, 0, 255, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            BA.OnReadValue += (state) =>
            {
                // The count is truncated to a byte, so 256 objects would read as 0.
                return (byte)Owner.objects.Count;
            };

            this.attributes.Add(BA);

            BA = new ByteAttribute(18, PropertyType.Unsigned1, "Embedded Object Number", 0, 0, 255, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            BA.OnReadValue += (state) =>
            {
                // IndexOf returns -1 when this object is not in the owner's list, and the byte
                // cast turns that into 255.
                return (byte)Owner.objects.IndexOf(this);
            };
            this.attributes.Add(BA);

            AA = new AsciiAttribute(19, "Software Version", "0.0.0.1", Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            AA.OnReadValue += () =>
            {
                return Owner.SoftwareRevision;
            };
            this.attributes.Add(AA);

            AA = new AsciiAttribute(20, "Hardware Version", "", Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            AA.OnReadValue += () =>
            {
                return Owner.HardwareRevision;
            };
            this.attributes.Add(AA);

            this.attributes.Add(new LongAttribute(21, PropertyType.Unsigned4, "Diagnostic Status", 0, 0, UInt32.MaxValue, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus));

            BA = new ByteAttribute(22, PropertyType.Boolean, "Reset", 0, 0, 1, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkConfig);
            // Reads always return 0, so the reset request is not echoed back.
            BA.OnReadValue += (state) =>
            {
                return 0;
            };
            // Any nonzero write clears the owner's Mapped flag; writing 0 has no effect.
            BA.OnWriteValue += (value, state) =>
            {
                if (value != 0)
                {
                    this.Owner.Mapped = false;
                }
            };

            this.attributes.Add(BA);

            this.attributes.Add(new ByteAttribute(23, PropertyType.Boolean, "Bus Available", 1, 0, 1, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkConfig));

            BA = new ByteAttribute(24, PropertyType.Boolean, "Bootstrap", 0, 0, 1, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkConfig);
            BA.OnReadValue += (state) =>
            {
                return (byte)(Owner.Bootstrap ? 1 : 0);
            };
            // Any nonzero value enables bootstrap, which changes what ALID 4 reports.
            BA.OnWriteValue += (value, state) =>
            {
                this.Owner.Bootstrap = value != 0 ? true : false;
            };
            this.attributes.Add(BA);

            BA = new ByteAttribute(25, PropertyType.Boolean, "Object Indicator", 0, 0, 1, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkConfig);
            BA.OnReadValue += (state) =>
            {
                return (byte)(Owner.Indicator ? 1 : 0);
            };
            BA.OnWriteValue += (value, state) =>
            {
                this.Owner.Indicator = value != 0 ? true : false;
            };
            this.attributes.Add(BA);

            BA = new ByteAttribute(26, PropertyType.Unsigned1, "Number of Times Mapped", 0, 0, 255, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            BA.OnReadValue += (state) =>
            {
                return (byte)(Owner.NumberTimesMapped);
            };
            this.attributes.Add(BA);

            BA = new ByteAttribute(27, PropertyType.Unsigned1, "Module Base Address", 0, 0, 255, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            BA.OnReadValue += (state) =>
            {
                return Owner.BaseObjAddress;
            };
            this.attributes.Add(BA);

            this.attributes.Add(new ByteAttribute(29, PropertyType.Boolean, "AL HB Disable", 0, 0, 1, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkConfig));
            this.attributes.Add(new ByteAttribute(32, PropertyType.Bitmap1, "Group Assignments Seed", 1, 0, 15, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkConfig));

            SA = new ShortAttribute(50, PropertyType.Unsigned2, "Paired Count", 0, 0, 65535, Units.None, 0, AttributeEE.NotSaved, AttributeClass.NetworkStatus);
            // Always reads 0, whatever the attribute holds.
            SA.OnReadValue += (state) =>
            {
                return 0;
            };
            this.attributes.Add(SA);
            #endregion

        }

        /// <summary>
        /// Read on demand by the Fault Status attribute (ALID 14), so assigning this field changes
        /// what that attribute reports.
        /// </summary>
        public byte FaultStatus;
        public object Logger;

        /// <summary>
        /// Appends on each call, so calling it twice leaves two entries with ALID 0x7A70;
        /// FindAttribute would return the first.
        /// </summary>
        public void AddHibernateAttribute()
        {
            this.attributes.Add(new ByteAttribute(0x7A70, PropertyType.Boolean, "Hibernation", 1, 0, 1, Units.None, 0, AttributeEE.NotSaved, AttributeClass.Command));
        }

        #region PUBLIC


        /// <summary>
        /// Action request to the object... the object processes the 
        /// action request, not ArcLinkXTMapper
        /// </summary>
        public byte[] DoAction(ushort actionID, byte[] inBytes, int offset, int count)
        {

            // Null means no handler produced a response, so the built-in handling below runs.
            byte[] retVal = null;
            if (OnAction != null)
            {
                retVal = OnAction(actionID, inBytes, offset, count);
            }

            if (retVal != null)
            {
                return retVal;
            }

            //If no response received from OnAction, perform default response

            else
            {
                // Request layout from offset: 2-byte count, 4-byte seed, 4-byte confirmation
                // value, all passed through conv_endian. The reply is the count followed by that
                // many generated bytes.
                if (actionID == 0x001B)
                {//Test clients Action Service.  They should recieve a
                    //Random amount of bytes.

                    RequireBytes(inBytes, offset, 10, actionID);
                    ushort randomByteCount = Functions.conv_endian(BitConverter.ToUInt16(inBytes, offset)); //Number of bytes to send back
                    uint randomByteSeed = Functions.conv_endian(BitConverter.ToUInt32(inBytes, offset + 2));//This is my random seed, will be used for generating a 'random' set of data
                    uint confirm = Functions.conv_endian(BitConverter.ToUInt32(inBytes, offset + 6));

                    // Any other confirmation value makes the request count as malformed, and
                    // nothing is generated.
                    if (confirm != 0x08675309)
                    {//They didn't send me the correct value..I can't trust and respond
                        throw new ArcLinkError(ErrorCode.MalformedPacket, this.objAddress, Service.Action, Property.Value, actionID);
                    }

                    // A ushort count plus 2 always fits in the array length, so the largest reply
                    // is 65537 bytes.
                    retVal = new byte[2 + randomByteCount];
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian(randomByteCount)), retVal, 2); //First two bytes of response are the number of bytes I'm going to send back

                    for (int i = 0; i < randomByteCount; i++)
                    {
                        // Each byte is its index plus seed mod 16, wrapping at 256. Example: seed
                        // 18 gives 2, so a count of 3 yields 2, 3, 4, and index 255 yields 1.
                        retVal[i + 2] = ((byte)(i + (randomByteSeed % 16)));
                    }
                }
                else if (actionID == 0x000B)
                {//Set up change of state information.

                    // Fields are read at absolute positions from the start of inBytes, ignoring
                    // offset; index 32 is the highest read, hence the 33-byte minimum.
                    RequireBytes(inBytes, 0, 33, actionID);
                    COS_ITEM cos_item = new COS_ITEM();
                    cos_item.sAddr = inBytes[22];
                    cos_item.dAddr = inBytes[23];
                    cos_item.ID = Functions.conv_endian(BitConverter.ToUInt16(inBytes, 28));
                    cos_item.trig = inBytes[32];

                    this.COS_Items.Add(cos_item);
                }
                else if (actionID == 0x214)
                {
                    // Locates the Class ID attribute; if its value is not one of the listed
                    // classes, the loop keeps scanning and the action silently does nothing,
                    // returning null.
                    for (int i = 0; i < this.attributes.Count; i++)
                    {
                        if (this.attributes[i].ALID == 4)//Class ID
                        {
                            ushort CID = ((ShortAttribute)(this.attributes[i])).GetValue();
                            if (CID == 0x3C || CID == 0x0002)
                            { // Soft Stop and Limits
                                // The float occupies bytes 28 to 31, so 32 bytes are needed from
                                // the start of the buffer.
                                RequireBytes(inBytes, 0, 32, actionID);
                                for (int j = 0; j < this.attributes.Count; j++)
                                {
                                    if (this.attributes[j].ALID == 31024)
                                    {
                                        FloatAttribute floatAttribute = (FloatAttribute)this.attributes[j];
                                        float spdLimit = 0;
                                        // The packet bytes are handed to BitConverter in reverse
                                        // order, so the wire order is the opposite of the host's
                                        // byte order.
                                        spdLimit = BitConverter.ToSingle(new byte[] { inBytes[31], inBytes[30], inBytes[29], inBytes[28] }, 0);
                                        floatAttribute.SetValue(spdLimit);
                                    }
                                }
                                // Stops after the first Class ID attribute that matched, so a
                                // duplicate ALID 4 entry is not processed.
                                break;
                            }
                        }
                    }
                }
                else if (actionID == 0x217)
                {
                    for (int i = 0; i < this.attributes.Count; i++)
                    {
                        if (this.attributes[i].ALID == 4)//Class ID
                        {
                            ushort CID = ((ShortAttribute)(this.attributes[i])).GetValue();
                            if (CID == 0x3C)
                            { // Soft Stop and Limits

                                //Update the get attributes for tolorences
                                RequireBytes(inBytes, 0, 33, actionID);
                                float sstp = 0;
                                byte[] sstpin = new byte[4];

                                // Tolerance type selects the target: 1 writes ALID 31024, 2 writes
                                // ALID 31032, and any other value updates nothing.
                                byte tolType = inBytes[28];
                                sstpin[0] = inBytes[32];
                                sstpin[1] = inBytes[31];
                                sstpin[2] = inBytes[30];
                                sstpin[3] = inBytes[29];
                                // Bytes 29 to 32 are reversed the same way as in action 0x214
                                // before being converted.
                                sstp = BitConverter.ToSingle(sstpin, 0);

                                // Every attribute with the selected ALID is set, not just the
                                // first, and the action itself returns null.
                                for (int j = 0; j < this.attributes.Count; j++)
                                {
                                    if (tolType == 1 && this.attributes[j].ALID == 31024)
                                    {
                                        FloatAttribute floatAttribute = (FloatAttribute)this.attributes[j];
                                        floatAttribute.SetValue(sstp);
                                    }
                                    else if (tolType == 2 && this.attributes[j].ALID == 31032)
                                    {
                                        FloatAttribute floatAttribute = (FloatAttribute)this.attributes[j];
                                        floatAttribute.SetValue(sstp);
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Reached only for action IDs with no built-in handling, after OnAction
                    // returned null or was unset.
                    throw new ArcLinkError(ErrorCode.ActionNotFound, this.objAddress, Service.Action, Property.Value, actionID);
                }
            }


            // Null for actions 0x000B, 0x214 and 0x217; only 0x001B builds a reply here.
            return retVal;
        }

        /// <summary>
        /// Throws MalformedPacket unless at least length bytes exist from start. Checking start
        /// against the array length first keeps the subtraction meaningful. Example: a 20-byte
        /// buffer checked for 33 bytes from 0 fails because 20 &lt; 33.
        /// </summary>
        private void RequireBytes(byte[] inBytes, int start, int length, ushort actionID)
        {
            if (inBytes == null || start < 0 || start > inBytes.Length || inBytes.Length - start < length)
            {
                throw new ArcLinkError(ErrorCode.MalformedPacket, this.objAddress, Service.Action, Property.Value, actionID);
            }
        }

        #endregion

    }

    /// <summary>
    /// One change-of-state entry created by action 0x000B: ID comes from bytes 28 and 29, the two
    /// addresses from bytes 22 and 23, and trig from byte 32 of the request.
    /// </summary>
    public class COS_ITEM
    {
        public ushort ID;
        public byte sAddr;
        public byte dAddr;
        public byte trig;
    }
}
