/*
 * Holds one text attribute value. Events let outside code supply the value on each read or observe
 * each write. When a read hook is attached, its result replaces the stored string, so later reads
 * see the last fetched text. The value has no per-state slots and no range limits.
 */
using System.Text;
using System.Xml.Serialization;
using GARSAREX.ArcLink;

namespace GARSAREX.ArcLinkXT
{
    public class AsciiAttribute : ArcLinkXTAttribute
    {
        public delegate string ReadValueHandler();
        public delegate void WriteValueHandler(string value);

        private string value;

        public AsciiAttribute(ushort alid, string attrName, string attrValue, Units attrUnits, int attrDecimal, AttributeEE attrEE, AttributeClass attrClass)
            : base(alid, attrName, PropertyType.Ascii, attrClass, attrUnits, attrDecimal, attrEE)
        {
            this.value = attrValue;
        }

        /// <summary>
        /// For example, "ABC" gives 4 bytes.
        /// </summary>
        public override int ByteLength
        {
            get 
            {
                // account for null termination too
                return (value.Length + 1);
            }
        }

        public string GetValue()
        {
            return GetValue(WeldSeqState.Idle);
        }

        /// <summary>
        /// The state argument is not used, so every state reads and writes the same single string.
        /// </summary>
        public string GetValue(WeldSeqState state)
        {
            if (OnReadValue != null)
            {
                value = OnReadValue();
            }

            return value;
        }

        public void SetValue(string val)
        {
            SetValue(val, WeldSeqState.Idle);
        }

        /// <summary>
        /// The string is stored before the write hook runs, so the hook sees the stored value
        /// already updated.
        /// </summary>
        public void SetValue(string val, WeldSeqState state)
        {
            this.value = val;

            if (OnWriteValue != null)
            {
                OnWriteValue(val);
            }
        }

        public event ReadValueHandler OnReadValue;
        public event WriteValueHandler OnWriteValue;
    }
}
