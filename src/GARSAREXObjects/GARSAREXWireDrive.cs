using System;
using GARSAREX.ArcLink;

namespace GARSAREX.GARSAREXObjects
{
    /* This is a class to support the Wire Drive Object */
    public class GARSAREXWireDrive : GARSAREXGeneral
    {
        /// <summary>
        /// Builds cache slots for WireDrive attributes that ShouldCache accepts; other classes
        /// throw ArgumentException.
        /// </summary>
        public GARSAREXWireDrive(int objectId, ObjectClass classEnumId, int objVendorId, int embeddedObjNum)
            : base(objectId, classEnumId, objVendorId,  embeddedObjNum)
        {
            /* Sanity check the class Id to make sure we pasted in the correct one */
            if (classEnumId != ObjectClass.WireDrive)
            {
                throw new ArgumentException("GARSAREXWireDrive can only have " + 
                                                ObjectClass.WireDrive.ToString() + " (not " + classEnumId.ToString() +") as class id.");
            }

            /* Add the ArcLink Attributes we want to cache */
            foreach (Attributes.WireDrive enVal in Enum.GetValues(typeof(Attributes.WireDrive)))
            {
                if (this.ShouldCache(enVal))
                {
                    // Skips keys already present so duplicate enum values cannot make Add throw.
                    if (!this.AttrList.ContainsKey((int)enVal))
                    {
                        this.AttrList.Add((int)enVal, new GARSAREXAttribute());
                    }
                }
            }



        }
    }
}
