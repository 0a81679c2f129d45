/*
 * Cached ArcLink object restricted to the ArcObject class and visible only inside the assembly.
 * After the base constructor registers its General and, for modules, Module slots, this one throws
 * ArgumentException for a mismatched class id. It then registers each cacheable ArcObject
 * attribute, and the ContainsKey check prevents a duplicate-key exception when ids overlap.
 */
using System;
using GARSAREX.ArcLink;
using static GARSAREX.ArcLink.Actions;
using static GARSAREX.ArcLink.Attributes;

namespace GARSAREX.GARSAREXObjects
{
    internal class GARSAREXArcObject : GARSAREXGeneral
    {
        public GARSAREXArcObject(int objectId, GARSAREX.ArcLink.ObjectClass classEnumId, int objVendorId, int embeddedObjNum)
            : base(objectId, classEnumId, objVendorId, embeddedObjNum)
        {
            if (classEnumId != GARSAREX.ArcLink.ObjectClass.ArcObject)
                throw new ArgumentException("GARSAREXArcObject can only have " + GARSAREX.ArcLink.ObjectClass.ArcObject.ToString() + " (not " + classEnumId.ToString() + ") as class id.");

            foreach (ArcObject item in Enum.GetValues(typeof(ArcObject)))
            {
                if (ShouldCache(item) && !AttrList.ContainsKey((int)item))
                    AttrList.Add((int)item, new GARSAREXAttribute());
            }
        }
    }
}
