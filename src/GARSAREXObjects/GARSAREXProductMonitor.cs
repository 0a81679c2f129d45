using System;
using GARSAREX.ArcLink;

namespace GARSAREX.GARSAREXObjects
{
    /* This is a class to support the Production Monitoring object */
    class GARSAREXProductMonitor : GARSAREXGeneral
    {
        /// <summary>
        /// Same setup as GARSAREXProductionMonitoring; AddObject builds that class for ProdMon, not
        /// this one.
        /// </summary>
        public GARSAREXProductMonitor(int objectId, ObjectClass classEnumId, int objVendorId, int embeddedObjNum)
            : base(objectId, classEnumId, objVendorId, embeddedObjNum)
        {
            /* Sanity check the class Id to make sure we pasted in the correct one */
            if (classEnumId != ObjectClass.ProdMon)
            {
                throw new ArgumentException("GARSAREXProductMonitor can only have " +
                                                ObjectClass.ProdMon.ToString() + " (not " + classEnumId.ToString() + ") as class id.");
            }

            /* Add the ArcLink Attributes we want to cache */
            foreach (Attributes.ProductionMonitoring enVal in Enum.GetValues(typeof(Attributes.ProductionMonitoring)))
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
