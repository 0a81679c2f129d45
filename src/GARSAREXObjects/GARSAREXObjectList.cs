/*
 * Keeps a cache of attribute-holder objects, keyed by object id, for the objects found through one
 * connection. ResetObjectList asks the connection for the current object ids and compares them
 * with the cache. If the ids and their normalized class ids match, it only resets each holder's
 * cached attribute values and bumps CleanCount. Otherwise it clears the cache and rebuilds it,
 * picking a holder subclass by class id, and bumps CreateCount. GetObject then serves holders by
 * id, returning null for ids not in the cache.
 */
using GARSAREX.ArcLink;
using GARSAREX.Support;
using System;
using System.Collections.Generic;

namespace GARSAREX.GARSAREXObjects
{
    public class GARSAREXObjectList
    {
        public int SessionId = -1;
        public string TargetAddress = String.Empty;
        public GARSAREXObjectList(GARSAREX_Connection cnx)
        {
            ObjectList = new Dictionary<int, GARSAREXGeneral>();
            this.cnx = cnx;
        }
        private Dictionary<int, GARSAREXGeneral> ObjectList;
        private GARSAREX_Logger logger = new GARSAREX_Logger();

        public int ResetCount { get; set; }
        public int SessionCount { get; set; }
        public int CreateCount { get; set; }
        public int CleanCount { get; set; }

        public GARSAREX_Connection cnx { get; set; }


        /// <summary>
        /// True only when there is a connection, the list is not null, and the count matches the
        /// cache. Each listed id must also be cached with the same class id as the bus now reports,
        /// after normalizing. For example, with a cache of {3, 5} and a bus list of [3, 7], the
        /// counts match but 7 is missing, so the result is false. A class id read that throws is
        /// not caught here and leaves ResetObjectList.
        /// </summary>
        private bool ObjectListCompare(int[] objList)
        {

            if (null == cnx)
            {
                return false;
            }

            if (null == objList)
            {
                return false;
            }

            if (objList.Length != ObjectList.Count)
            {
                return false;
            }

            
            foreach (int objId in objList)
            {                
                // The cached holders store the normalized class (see AddObject), so the value read
                // here must be normalized the same way or remapped objects would never compare
                // equal.
                ObjectClass classId = GARSAREXObject.NormalizeClass((ObjectClass)cnx.ReadShortAttribute(objId, Attributes.General.ClassID));

                if (!ObjectList.ContainsKey(objId) ||
                    ObjectList[objId].ClassId != (int)classId)
                {
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Empties the cache and refills it with one holder per id, reading class, vendor and
        /// embedded number from each object. A failed read throws part way, leaving a partly filled
        /// cache.
        /// </summary>
        private int BuildObjectList(int[] objList)
        {

            if (null == ObjectList)
            {
                ObjectList = new Dictionary<int, GARSAREXGeneral>();
            }
            else
            {
                ObjectList.Clear();
            }

            int rv = 0;
            foreach (int objId in objList)
            {
                ObjectClass classId = (ObjectClass)cnx.ReadShortAttribute(objId, Attributes.General.ClassID);
                int objVendorId = cnx.ReadShortAttribute(objId, Attributes.General.VendorID);
                int embeddedObjNum = cnx.ReadByteAttribute(objId, Attributes.General.EmbeddedObjNum);
                
                this.AddObject(objId, classId, objVendorId, embeddedObjNum);
                // Counts every id tried, including those AddObject rejected, so the result can
                // exceed the number of cached holders.
                rv++;
            }

            //log GARSAREX Cache
            if (logger.IsDebugSupported)
            {
                logger.LogDebug("GARSAREX Cache list:");
                foreach (var entry in ObjectList)
                {
                    logger.LogDebug($"Object ID: {entry.Value.ObjectId}");
                    logger.LogDebug($"# Attributes: {entry.Value.AttrList.Count}");
                }
            }
            return rv;
        }

        /// <summary>
        /// Keeps every holder and its attribute keys and only clears their cached values.
        /// </summary>
        private void CleanObjectList()
        {
            foreach (GARSAREXGeneral obj in ObjectList.Values)
            {
                obj.ResetCachedAttributes();
            }
        }

        /// <summary>
        /// Returns false, adding nothing, when Dictionary.Add meets an id already cached or a
        /// holder constructor rejects the class id. Both throw ArgumentException.
        /// </summary>
        private bool AddObject(int objId, ObjectClass objClassId, int objVendorId, int embeddedObjNum)
        {

            try
            {
                // The class id is normalized first, so a remapped class value (remote I/O mapping
                // bits set) gets the holder of its plain class.
                objClassId = GARSAREXObject.NormalizeClass(objClassId);
                switch (objClassId)
                {
                    case ObjectClass.AnyBus:
                        {
                            ObjectList.Add(objId, new GARSAREXAnyBus(objId, objClassId, objVendorId, embeddedObjNum));
                            break;
                        }

                    case ObjectClass.ArcObject:
                        {
                            ObjectList.Add(objId, new GARSAREXArcObject(objId, objClassId, objVendorId, embeddedObjNum));
                            break;
                        }

                    case ObjectClass.DeviceNet:
                        {
                            ObjectList.Add(objId, new GARSAREXDeviceNet(objId, objClassId, objVendorId, embeddedObjNum));
                            break;
                        }

                    case ObjectClass.Ethernet:
                        {
                            ObjectList.Add(objId, new GARSAREXEthernet(objId, objClassId, objVendorId, embeddedObjNum));
                            break;
                        }

                    case ObjectClass.ProdMon:
                        {
                            ObjectList.Add(objId, new GARSAREXProductionMonitoring(objId, objClassId, objVendorId, embeddedObjNum));
                            break;
                        }

                    // All three travel classes share one holder type, which accepts exactly these
                    // three class ids.
                    case ObjectClass.DNTravel:
                    case ObjectClass.TractorTravel:
                    case ObjectClass.TravelCont:
                        {
                            ObjectList.Add(objId, new GARSAREXTravelCarriage(objId, objClassId, objVendorId, embeddedObjNum));
                            break;
                        }

                    case ObjectClass.WeldCont:
                        {
                            ObjectList.Add(objId, new GARSAREXWeldController(objId, objClassId, objVendorId, embeddedObjNum));
                            break;
                        }

                    case ObjectClass.WireDrive:
                        {
                            ObjectList.Add(objId, new GARSAREXWireDrive(objId, objClassId, objVendorId, embeddedObjNum));
                            break;
                        }
                    // Classes with no case of their own get the generic holder.
                    default:
                        {
                            ObjectList.Add(objId, new GARSAREXGeneral(objId, objClassId, objVendorId, embeddedObjNum));
                            break;
                        }
                }

            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }

        public void ResetObjectList()
        {
            logger.LogDebug($"GARSAREXObjectList.{nameof(ResetObjectList)}");
            int[] objList = cnx.SearchObjects();

            // No objects found drops the whole cache, and neither counter changes.
            if (null == objList || objList.Length == 0)
            {
                ObjectList = new Dictionary<int, GARSAREXGeneral>();
            }
            else
            {
                bool listsAreTheSame = this.ObjectListCompare(objList);

                /* lists are the same, just call clean else rebuild the whole thing */
                if (listsAreTheSame)
                {
                    this.CleanObjectList();
                }
                else
                {
                    this.BuildObjectList(objList);
                }

                // Exactly one of CleanCount or CreateCount is bumped per non-empty search.
                if (listsAreTheSame)
                {
                    this.CleanCount++;
                }
                else
                {
                    this.CreateCount++;
                }
            }
        }

        /// <summary>
        /// Creates an empty cache if none exists, so lookups before any reset return null rather
        /// than failing.
        /// </summary>
        public GARSAREXGeneral GetObject(int objId)
        {
            if (null == ObjectList)
            {
                ObjectList = new Dictionary<int, GARSAREXGeneral>();
            }

            if (ObjectList.ContainsKey(objId))
            {
                return ObjectList[objId];
            }

            return null;
        }
    }
}
