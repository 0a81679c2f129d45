using System;

namespace GARSAREX.ArcLink
{
    /* Possible Enumerations for Attribute Values */
    public class AttributeEnumeration
    {
        public string EnumString;
        public int EnumValue;

        /// <summary>
        /// Pairs a raw attribute value with the text shown for it; ToString gives only that text.
        /// </summary>
        public AttributeEnumeration(int value, string enumStr)
        {
            EnumValue = value;
            EnumString = enumStr;
        }

        /* Function returns string version of this object */
        public override string ToString()
        {
            return EnumString;
        }
    }
}
