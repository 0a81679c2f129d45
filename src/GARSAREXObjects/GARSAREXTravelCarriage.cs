using System;
using GARSAREX.ArcLink;

namespace GARSAREX.GARSAREXObjects
{
    /* This is a class to support Mechanized travel carriage */
    class GARSAREXTravelCarriage : GARSAREXGeneral
    {
        /// <summary>
        /// One class serves all three travel classes, so its cache set is the TravelCarriage
        /// attribute enum whatever the class.
        /// </summary>
        public GARSAREXTravelCarriage(int objectId, ObjectClass classEnumId, int objVendorId, int embeddedObjNum)
            : base(objectId, classEnumId, objVendorId, embeddedObjNum)
        {
            /* Sanity check the class Id to make sure we pasted in the correct one */
            if (classEnumId != ObjectClass.TractorTravel && classEnumId != ObjectClass.DNTravel && classEnumId != ObjectClass.TravelCont)
            {
                throw new ArgumentException("GARSAREXTravelCarriage can only have " +
                                                ObjectClass.TractorTravel.ToString() + " or " +
                                                ObjectClass.DNTravel.ToString() + " or " + 
                                                ObjectClass.TravelCont.ToString() + " (not " + classEnumId.ToString() + ") as class id.");
            }

            /* Add the ArcLink Attributes we want to cache */
            foreach (Attributes.TravelCarriage enVal in Enum.GetValues(typeof(Attributes.TravelCarriage)))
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
