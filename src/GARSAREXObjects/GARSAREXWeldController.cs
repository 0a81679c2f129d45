using System;
using GARSAREX.ArcLink;

namespace GARSAREX.GARSAREXObjects
{
    /* This is a class to support the Weld Controller device */
    public class GARSAREXWeldController : GARSAREXGeneral
    {
        /// <summary>
        /// Builds cache slots for WeldController attributes that ShouldCache accepts; other classes
        /// throw ArgumentException.
        /// </summary>
        public GARSAREXWeldController(int objectId, ObjectClass classEnumId, int objVendorId, int embeddedObjNum)
            : base(objectId, classEnumId, objVendorId, embeddedObjNum)
        {

            /* Sanity check the class Id to make sure we pasted in the correct one */
            if (classEnumId != ObjectClass.WeldCont)
            {
                throw new ArgumentException("GARSAREXWeldController can only have " +
                                                ObjectClass.WeldCont.ToString() + " (not " + classEnumId.ToString() + ") as class id.");
            }

            /* Add the ArcLink Attributes we want to cache */
            foreach (Attributes.WeldController enVal in Enum.GetValues(typeof(Attributes.WeldController)))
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
