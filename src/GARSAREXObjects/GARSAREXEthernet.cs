/*
 * Cached ArcLink object for the Ethernet class. It throws ArgumentException unless the class id is
 * Ethernet, then adds an empty GARSAREXAttribute slot for each cacheable Ethernet member whose id
 * the base constructor has not already registered.
 */
using System;
using GARSAREX.ArcLink;
using static GARSAREX.ArcLink.Attributes;

namespace GARSAREX.GARSAREXObjects
{
    public class GARSAREXEthernet : GARSAREXGeneral
    {
        public GARSAREXEthernet(int objectId, GARSAREX.ArcLink.ObjectClass classEnumId, int objVendorId, int embeddedObjNum)
            : base(objectId, classEnumId, objVendorId, embeddedObjNum)
        {
            if (classEnumId != GARSAREX.ArcLink.ObjectClass.Ethernet)
                throw new ArgumentException("GARSAREXEthernet can only have " + ObjectClass.Ethernet.ToString() + " (not " + classEnumId.ToString() + ") as class id.");

            foreach (Ethernet item in Enum.GetValues(typeof(Ethernet)))
            {
                if (ShouldCache(item) && !AttrList.ContainsKey((int)item))
                    AttrList.Add((int)item, new GARSAREXAttribute());
            }
        }
    }
}
