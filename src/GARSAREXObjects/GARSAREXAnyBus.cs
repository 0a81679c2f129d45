/*
 * Specializes the general cached ArcLink object for the AnyBus class. The base constructor first
 * adds cache slots for General attributes, and for Module attributes when the object is a module.
 * This constructor then rejects any other class id and adds a slot for each Anybus member marked
 * cacheable, skipping ids already present.
 */
using System;
using GARSAREX.ArcLink;
using static GARSAREX.ArcLink.Actions;
using static GARSAREX.ArcLink.Attributes;

namespace GARSAREX.GARSAREXObjects
{
    public class GARSAREXAnyBus : GARSAREXGeneral
    {
        public GARSAREXAnyBus(int objectId, GARSAREX.ArcLink.ObjectClass classEnumId, int objVendorId, int embeddedObjNum)
            : base(objectId, classEnumId, objVendorId, embeddedObjNum)
        {
            if (classEnumId != GARSAREX.ArcLink.ObjectClass.AnyBus)
                throw new ArgumentException("GARSAREXAnyBus can only have " + GARSAREX.ArcLink.ObjectClass.AnyBus.ToString() + " (not " + classEnumId.ToString() + ") as class id.");

            foreach (Anybus item in Enum.GetValues(typeof(Anybus)))
            {
                if (ShouldCache(item) && !AttrList.ContainsKey((int)item))
                    AttrList.Add((int)item, new GARSAREXAttribute());
            }
        }
    }
}
