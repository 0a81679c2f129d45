/*
 * Keeps an unsigned 16-bit attribute as 16 slots, one per weld sequence state. Writes are checked
 * against inclusive low and high limits, and events let outside code supply reads or observe
 * writes. Attributes of class CommandSMem or ReferenceSMem keep per-state values. Other classes
 * store each write in every slot.
 */
using System.Xml.Serialization;
using GARSAREX.ArcLink;

namespace GARSAREX.ArcLinkXT
{
    public class ShortAttribute : ArcLinkXTAttribute
    {
        public delegate ushort ReadValueHandler(WeldSeqState state);
        public delegate void WriteValueHandler(ushort value, WeldSeqState state);

        private ushort[] value;
        public ushort lowLimit;
        public ushort highLimit = 0xFFFF;

        public ShortAttribute(ushort alid, PropertyType attrType, string attrName, ushort attrValue, ushort lowLim, ushort highLim, Units attrUnits, int attrDecimal, AttributeEE attrEE,  AttributeClass attrClass)
            : base(alid, attrName, attrType, attrClass, attrUnits, attrDecimal, attrEE)
        {
            // A state whose integer value is 16 or more throws IndexOutOfRangeException when it is
            // used as an index.
            value = new ushort[16];
            for (int i = 0; i < 16; i++)
            {
                value[i] = attrValue;
            }

            lowLimit = lowLim;
            highLimit = highLim;
        }

        /// <summary>
        /// This is always 2 bytes, whatever the stored value.
        /// </summary>
        public override int ByteLength
        {
            get 
            {
                return sizeof(ushort); 
            }
        }

        public ushort GetValue()
        {
            return this.GetValue(WeldSeqState.Idle);
        }

        /// <summary>
        /// With a read hook attached, the hook's value replaces this state's cached slot before it
        /// is returned. Without one, the cached slot is returned unchanged.
        /// </summary>
        public ushort GetValue(WeldSeqState state)
        {
            if (OnReadValue != null)
            {
                value[(int)state] = OnReadValue(state);
            }

            return value[(int)state];
        }

        public void SetValue(ushort val)
        {
            SetValue(val, WeldSeqState.Idle);
        }

        /// <summary>
        /// The checks run before any store, so a rejected value leaves every slot unchanged and no
        /// write event fires. Values equal to a limit are accepted.
        /// </summary>
        public void SetValue(ushort val, WeldSeqState state)
        {
            // make sure the value is in range
            if (val < lowLimit)
            {
                throw new ArcLinkError(ErrorCode.AttributeLowLimit, 0, Service.Write, Property.Value, ALID);
            }
            if (val > highLimit)
            {
                throw new ArcLinkError(ErrorCode.AttributeHighLimit, 0, Service.Write, Property.Value, ALID);
            }

            if ((AttrClass == AttributeClass.CommandSMem) || (AttrClass == AttributeClass.ReferenceSMem))
            {
                value[(int)state] = val;
            }
            else
            {
                // For example, SetValue(7, state 4) on a non-SMem attribute sets every slot to 7,
                // so GetValue() for Idle also returns 7.
                for (int i = 0; i < 16; i++)
                {
                    value[i] = val;
                }
            }
            if (OnWriteValue != null)
            {
                OnWriteValue(val, state);
            }
        }

        public event ReadValueHandler OnReadValue;
        public event WriteValueHandler OnWriteValue;
    }
}
