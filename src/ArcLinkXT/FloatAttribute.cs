/*
 * Keeps a float attribute as 16 slots indexed by weld sequence state, range-checks writes against
 * inclusive limits, and lets outside code supply reads or observe writes through events.
 * Attributes of class CommandSMem or ReferenceSMem keep a separate value per state. All other
 * classes keep one value copied into every slot.
 */
using System.Xml.Serialization;
using GARSAREX.ArcLink;

namespace GARSAREX.ArcLinkXT
{
    public class FloatAttribute : ArcLinkXTAttribute
    {
        public delegate float ReadValueHandler(WeldSeqState state);
        public delegate void WriteValueHandler(float value, WeldSeqState state);

        private float[] value;
        public float lowLimit = -1.0E10f;
        public float highLimit = 1.0E10f;

        public FloatAttribute(ushort alid, PropertyType attrType, string attrName, float attrValue, float lowLim, float highLim, Units attrUnits, int attrDecimal, AttributeEE attrEE, AttributeClass attrClass)
            : base(alid, attrName, attrType, attrClass, attrUnits, attrDecimal, attrEE)
        {
            // There is one slot per state, and every slot starts with the initial value. A state
            // whose integer value is 16 or more makes GetValue and SetValue throw
            // IndexOutOfRangeException.
            value = new float[16];
            for (int i = 0; i < 16; i++)
            {
                value[i] = attrValue;
            }

            lowLimit = lowLim;
            highLimit = highLim;
        }

        public override int ByteLength
        {
            get
            {
                return sizeof(float);
            }
        }

        public float GetValue()
        {
            return GetValue(WeldSeqState.Idle);
        }

        /// <summary>
        /// When a read hook is attached, its result is cached in this state's slot before being
        /// returned.
        /// </summary>
        public float GetValue(WeldSeqState state)
        {
            if (OnReadValue != null)
            {
                value[(int)state] = OnReadValue(state);
            }

            return value[(int)state];
        }

        public void SetValue(float val)
        {
            SetValue(val, WeldSeqState.Idle);
        }

        /// <summary>
        /// The limits are inclusive. A value outside them throws before anything is stored or the
        /// write event fires, so all slots keep their old values. A NaN fails both comparisons and
        /// is stored.
        /// </summary>
        public void SetValue(float val, WeldSeqState state)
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
                // For example, SetValue(5, state 3) on a non-SMem attribute sets all 16 slots to
                // 5, so every state then reads 5.
                for (int i = 0; i < 16; i++)
                {
                    value[i] = val;
                }
            }
            // The hook gets the caller's state even when the value was copied into every slot.
            if (OnWriteValue != null)
            {
                OnWriteValue(val, state);
            }
        }

        public event ReadValueHandler OnReadValue;
        public event WriteValueHandler OnWriteValue;
    }
}
