/*
 * Cached ArcLink object for the DeviceNet class. The base constructor runs first and fills the
 * General and Module slots. A class id other than DeviceNet then throws, and each DeviceNet
 * attribute carrying the cacheable marker gets an empty slot unless its id is already taken.
 */
using System;
using GARSAREX.ArcLink;
using static GARSAREX.ArcLink.Actions;
using static GARSAREX.ArcLink.Attributes;

namespace GARSAREX.GARSAREXObjects
{
    public class GARSAREXDeviceNet : GARSAREXGeneral
    {
        public GARSAREXDeviceNet(int objectId, GARSAREX.ArcLink.ObjectClass classEnumId, int objVendorId, int embeddedObjNum)
            : base(objectId, classEnumId, objVendorId, embeddedObjNum)
        {
            if (classEnumId != GARSAREX.ArcLink.ObjectClass.DeviceNet)
                throw new ArgumentException("GARSAREXDeviceNet can only have " + GARSAREX.ArcLink.ObjectClass.DeviceNet.ToString() + " (not " + classEnumId.ToString() + ") as class id.");

            foreach (DeviceNet item in Enum.GetValues(typeof(DeviceNet)))
            {
                if (ShouldCache(item) && !AttrList.ContainsKey((int)item))
                    AttrList.Add((int)item, new GARSAREXAttribute());
            }
        }
    }
}
