using System;
using GARSAREX.ArcLink;

namespace GARSAREX.ArcLinkXT
{
    /* This class is an abstract class that is used by all specific
     * implementations of an ArcLink XT like attribute.  This class supports the
     * basic attribute event architecture so that everything can be called from a 
     * common interface in the ArcLinkXTObject I/F.
     */

    /* Definition of an abstract attribute */
    public abstract class ArcLinkXTAttribute
    {
        //////////////////////////////////////////////////////////////////////////////////////
        //  Properties
        //////////////////////////////////////////////////////////////////////////////////////

        /* Indicates the number of bytes this specific attribute is
         * It's a virtual function that must be overridden in specific classes.
         */
        public virtual int ByteLength { get { return 1; } }  /* Read as Property */

        /* ArcLink ID for this specific attribute */
        public UInt16 ALID { get; protected set; }

        /* Read as Property - Attribute Name string */
        public string AttrName { get; protected set; }

        /* Read as Property - Indicates the type of attribute this specific instance is dealing with */
        public AttributeClass AttrClass { get; protected set; }

        /* Read as Property - Indicates if the attribute derives from a standard ArcLink attribute or was added by an AL-XT device */
        public AttributeEE AttrEE { get; protected set; }

        /* Read as Property - Indicates the ArcLink data type that the attribute maps to */
        public PropertyType AttrType { get; protected set; }

        /* Read as Property - Indicates the units of measure for the traffic on this attribute */
        public Units AttrUnits { get; protected set; }

        /* Read as Property - Indicates the number of places to the right of the decimal are to be displayed */
        public int AttrDecimal { get; protected set; }

        //////////////////////////////////////////////////////////////////////////////////////
        //  Constructors
        //////////////////////////////////////////////////////////////////////////////////////

        /* Constructor */
        public ArcLinkXTAttribute(UInt16 alid, string name, PropertyType attrType, AttributeClass attrClass,
                                     Units attrUnits, int attrDecimal, AttributeEE attrEE)
        {
            this.AttrType = attrType;
            this.AttrClass = attrClass;
            this.AttrUnits = attrUnits;
            this.AttrDecimal = attrDecimal;
            // AttrType is assigned twice here; the second assignment has no further effect.
            this.AttrType = attrType;
            this.AttrEE = attrEE;
            this.ALID = alid;
            this.AttrName = name;
        }
    }
}
