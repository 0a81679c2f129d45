using GARSAREX.ArcLink;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Reflection;

namespace GARSAREX.GARSAREXObjects
{
    /// <summary>
    /// Finds objects and modules on the bus through one connection, building the GARSAREXObject or
    /// GARSAREXModule type chosen at run time by reflection.
    /// </summary>
    public class GARSAREXModuleManager
    {
        /// <summary>
        /// Each retry waits 10 seconds, so a bus that never settles holds enumeration for about a
        /// minute before it returns an empty list.
        /// </summary>
        private const int BusSettleRetries = 6;
        //////////////////////////////////////////////////////////////////////////////////////
        //  Constructor
        //////////////////////////////////////////////////////////////////////////////////////
        public GARSAREXModuleManager(GARSAREX_Connection conn)
        {
            _connection = conn;
            _objectLock = new object();
            _moduleLock = new object();
            _objectType = typeof(GARSAREXObject);
            _moduleType = typeof(GARSAREXModule);
        }

        /* Instantiating a class derived from GARSAREXModule
         * will allow the GetGARSAREXModuleList to instantiate
         * the derived class and use it instead of the base class
         */
        public void SetConnectionModuleType(Type aType)
        {
            // Types not derived from GARSAREXModule are ignored silently and the previous module
            // type stays in use.
            if (aType.IsSubclassOf(typeof(GARSAREXModule)))
            {
                _moduleType = aType;
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        //  Private Fields
        //////////////////////////////////////////////////////////////////////////////////////

        private GARSAREX_Connection _connection;
        private object _objectLock;
        private object _moduleLock;

        private Type _objectType; /* Type of the GARSAREXObject class or derived class*/
        private Type _moduleType; /* Type of the GARSAREXModule cass or derived class */

        //////////////////////////////////////////////////////////////////////////////////////
        //  Private Methods
        //////////////////////////////////////////////////////////////////////////////////////

        /* Enumerate the GARSAREXObjects on the bus into a list of GARSAREXObject or Class derived
         * from GARSAREXObject 
         */
        private List<GARSAREXObject> CollectGARSAREXObjects()
        {
            List<GARSAREXObject> returnList = new List<GARSAREXObject>();

            if (!CheckSystemConnected())
            {
                return returnList;
            }

            /* Wait for bus to be settled down */
            if (!IsStandaloneBoard())
            {
                // Post-decrement leaves rtys at -1 only when every try failed; a success on the
                // last try leaves 0, so the timeout test below is rtys < 0.
                int rtys = BusSettleRetries;
                while (rtys-- > 0)
                {
                    if (CheckIfBusAvailable())
                    {
                        break;
                    }
                    // CheckIfBusAvailable can itself poll for about 16 seconds, so one retry can
                    // take well over 10 seconds.
                    Thread.Sleep(1000 * 10); // 10 secs default
                }

                // Did hit bus settle timeout?
                if (rtys < 0)
                {
                    return returnList;
                }
            }

            // Serialises enumeration, since GetLEALSSNObjects also locks _objectLock around its
            // own bus reads.
            lock (_objectLock)
            {
                /* Get info on our GARSAREXObject or derived class */
                var CtorInfo = _objectType.GetConstructor(new Type[] {typeof(int), typeof(int), typeof(int), typeof(ObjectClass)});
                if (null == CtorInfo)
                {
                    return new List<GARSAREXObject>(); /* no point so just return an empty list */
                }

                int[] objIds = _connection.SearchObjects();
                if (null == objIds || objIds.Length == 0)
                {
                    return new List<GARSAREXObject>(); /* no point so just return an empty list */
                }

                foreach (int objId in objIds)
                {
                    /* We create all objects with the minimum info we need to do our
                     * job and we can create boot and safety masters and slaves by
                     * doing this
                     */
                    ushort vendorId = 0;
                    try
                    {
                        // An object that will not report a vendor id is dropped from the list
                        // rather than failing the whole scan.
                        vendorId = _connection.ReadShortAttribute(objId, Attributes.General.VendorID);
                    }
                    catch
                    {
                        continue; // skip this object
                    }

                    byte embObjNum;
                    try
                    {
                        embObjNum = _connection.ReadByteAttribute(objId, Attributes.General.EmbeddedObjNum);
                    }
                    catch /* Not all garsarex objects have embedded Attribute */
                    {
                        // Boot and safety objects have no embedded number, so 0xFF marks them;
                        // since it is not 0, CollectGARSAREXModules never counts them as modules.
                        embObjNum = 0XFF;  /* 255 = use for boot and safety master and slave */
                    }

                    ushort classId;
                    try
                    {
                        // When the class id cannot be read, 1000 stands in as the class so the
                        // object is still listed.
                        classId = _connection.ReadShortAttribute(objId, Attributes.General.ClassID);
                    }
                    catch /* Some objects Class id not support like bootmaster v1 font */
                    { classId = 1000; } // Using 1000 because we dont have enum for Bootmaster v1 font

                    var garsarexObject = CtorInfo.Invoke(new object[] { objId, (int)vendorId, (int)embObjNum, (ObjectClass)classId });

                    /* Add it to our list */
                    returnList.Add((GARSAREXObject)garsarexObject);
                }

            }
            return returnList;
        }

        /// <summary>
        /// True when the base object's class is anything other than BootMaster, 0 or
        /// EVChargeController; only then is the bus-settle wait skipped.
        /// </summary>
        private bool IsStandaloneBoard()
        {
            bool ret = false;
            // Unlike CheckIfBusAvailable, this read has no try/catch, so a failed read throws out
            // of CollectGARSAREXObjects.
            ObjectClass classId= (ObjectClass)_connection.ReadShortAttribute(0, Attributes.General.ClassID, true);
            if (classId != ObjectClass.BootMaster && classId != 0 && classId != ObjectClass.EVChargeController)
            {
                ret = true;
            }
            return ret;
        }

        /* Enumerate the GARSAREXModules on the bus into a list of GARSAREXModule or Class derived
         * from GARSAREXModule 
         */
        private List<GARSAREXModule> CollectGARSAREXModules()
        {
            List<GARSAREXObject> garsarexObjs = CollectGARSAREXObjects();
            if (null == garsarexObjs || garsarexObjs.Count == 0)
            {
                return new List<GARSAREXModule>(); /* no point so just return an empty list */
            }
               
            List<GARSAREXModule> moduleList = new List<GARSAREXModule>();

            lock (_moduleLock)
            {
                /* get info on our module class or derived class CTOR */
                var CtorInfo = _moduleType.GetConstructor(new Type[] { typeof(int), typeof(int), typeof(int), typeof(int) });
                if (null == CtorInfo) 
                {
                    return new List<GARSAREXModule>(); /* no point so just return an empty list */
                }
                // Optional; when the type has no such method, modules are returned without model
                // or board details.
                var minfo = _moduleType.GetMethod("ReadModuleInfo", new Type[] { typeof(GARSAREX_Connection), typeof(bool) });

                /* Add only object that are zalberix modules */
                foreach (GARSAREXObject obj in garsarexObjs)
                {
                    if (obj.VendorId == GARSAREXObject.ZALBERIX_VENDOR_ID ||
                        obj.VendorId == GARSAREXObject.ZALBERIX_EXTENDED_ID)
                    {
                        // Only embedded object 0 stands for a whole module, so each module is
                        // listed once.
                        if (obj.EmbeddedObjectId == 0) /* Only master object is a module */
                        {
                            ushort ssn = _connection.ReadShortAttribute(obj.ObjectId, Attributes.General.SiliconSerialNum);
                            // Dips is always passed as -1 here.
                            var garsarexModule = CtorInfo.Invoke(new object[] { obj.ObjectId, obj.VendorId, ssn, -1 });
                            /* The module's objects are those with its silicon serial number */
                            foreach (GARSAREXObject embObj in garsarexObjs)
                            {
                                if ((embObj.VendorId == GARSAREXObject.ZALBERIX_VENDOR_ID ||
                                     embObj.VendorId == GARSAREXObject.ZALBERIX_EXTENDED_ID) &&
                                    ssn == _connection.ReadShortAttribute(embObj.ObjectId, Attributes.General.SiliconSerialNum))
                                {
                                    ((GARSAREXModule)garsarexModule).AddObject(embObj);
                                }
                            }
                            if (null != minfo)
                            {
                                /* Add object module info */
                                minfo.Invoke(garsarexModule, new object[] { _connection, true });
                            }
                            moduleList.Add((GARSAREXModule)garsarexModule);
                        }
                    }
                }
            }

            return moduleList;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        //  Public Methods
        //////////////////////////////////////////////////////////////////////////////////////

        /* Iterate through all Bases, return true if SBA is true for all */
        public bool CheckAllBusAvailable()
        {
            /* Check the connection to Qcan */
            if (!CheckSystemConnected())
            {
                return false;
            }

            /* Get list of objects on bus */
            int[] objIds = _connection.SearchObjects();
            if (null == objIds || objIds.Length == 0)
            {
                return false;
            }

            foreach (int objId in objIds)
            {
                try
                {
                    /* Read the vendor ID */
                    int vendorId = _connection.ReadShortAttribute(objId, Attributes.General.VendorID);

                    /* If the vendor id is zalberix */
                    if (vendorId == GARSAREXObject.ZALBERIX_VENDOR_ID ||
                        vendorId == GARSAREXObject.ZALBERIX_EXTENDED_ID)
                    {
                        /* Read the number of embedded objects */
                        int embObjN = _connection.ReadByteAttribute(objId, Attributes.General.EmbeddedObjNum);

                        /* If it's embedded object 0 then check SBA to see if it's available */
                        if (embObjN == 0)
                        {
                            if (!_connection.ReadBooleanAttribute(objId, Attributes.General.BusAvailable))
                            {
                                return false; /* If SBA is false return false */
                            }
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }

            return true; /* We checked all bases and all returned SBA = true */
        }

        /* Check if base object SBA attribute is set to true indicating that the bus is available */
        public bool CheckIfBusAvailable()
        {
            /* Base object Id */
            const int baseObjId = 0;
            // Starts false so the poll loop below runs unless the class check sets it true.
            bool isAvailable = false;
            int ctr = 0;

            /* Check the connection to Qcan */
            if (!CheckSystemConnected())
            {
                return false;
            }

            /* Check the class of the base object */
            try
            {
                ushort classId = _connection.ReadShortAttribute(baseObjId, Attributes.General.ClassID, true);
                /* Only class ids 0 and 0xFFFF wait for the BusAvailable attribute */
                if (classId != 0 && classId != 0xFFFF)
                {
                    isAvailable = true;
                }
            }
            catch
            {
                return false;
            }

            while (!isAvailable)
            {
                /* Read the base objects BA attribute */
                try
                {
                    isAvailable = _connection.ReadBooleanAttribute(baseObjId, Attributes.General.BusAvailable, true);
                }
                catch (ArcLinkError)
                {   /* Fast initializing objects will sometimes throw and error when they haven't
                     * gotten all of their code loaded; allows the lockout exceptions to be taken care of
                     * here.
                     */
                    isAvailable = false;
                }

                /* If false wait for a one second before reading again */
                if (!isAvailable)
                {
                    Thread.Sleep(1000);
                }

                // ctr is checked after the sleep and goes 0..16, so the loop makes at most 17
                // reads and sleeps about 16 seconds before giving up.
                if (ctr++ > 15) /* Break out of loop if it doesn't return */
                {
                    break;
                }
            }

            return isAvailable;
        }

        /* Check the Qcan connection and reconnect if false */
        public bool CheckSystemConnected()
        {
            try
            {
                if (null == _connection)
                {
                    return false;
                }

                if (!_connection.Connected)
                {
                    // Resets only when auto reconnect cannot act: when it is off or paused.
                    if (!_connection.AutoReconnectIsEnabled || (_connection.AutoReconnectIsEnabled && _connection.PauseAutoReconnect))
                    {
                        _connection.ResetConnection();
                        Thread.Sleep(1 * 1000); /* Wait 1 seconds for connection */
                    }
                }
            }
            catch
            {
                return false;
            }

            // Read again after any reset so the result reflects the outcome of the one-second
            // wait.
            return _connection.Connected;
        }

        /* Get collection of GARSAREX Object Ids */
        public int[] GetGARSAREXObjectIds()
        {
            if (!CheckSystemConnected())
            {
                return new int[0];
            }

            // May return null when the connection gives none; only the not-connected path is
            // turned into an empty array.
            return _connection.SearchObjects();
        }

        /* Get specified list of GARSAREX Objects base on ssn */
        public List<GARSAREXObject> GetLEALSSNObjects(ushort ssn)
        {
            List<GARSAREXObject> garsarexObjs = CollectGARSAREXObjects();
            if (null == garsarexObjs || garsarexObjs.Count == 0)
            {
                return new List<GARSAREXObject>(); /* no point so just return an empty list */
            }
            List<GARSAREXObject> returnList = new List<GARSAREXObject>();
            lock (_objectLock)
            {
                /* Add only object that are zalberix objects */
                foreach (GARSAREXObject obj in garsarexObjs)
                {
                    /* All zalberix objects respond to the SSN attribute */
                    if (obj.VendorId == GARSAREXObject.ZALBERIX_VENDOR_ID ||
                        obj.VendorId == GARSAREXObject.ZALBERIX_EXTENDED_ID)
                    {
                        // This read is not guarded, so one failing object throws out of the whole
                        // call.
                        if (ssn == _connection.ReadShortAttribute(obj.ObjectId, Attributes.General.SiliconSerialNum))
                        {
                            returnList.Add(obj);
                        }
                    }
                }
            }
            return returnList;
        }

        /* Returns a list of GARSAREX objects */
        public List<GARSAREXObject> GetGARSAREXObjectList()
        {
            return CollectGARSAREXObjects();
        }

        /* Returns a list of GARSAREX modules objects which contain info 
         * about the module level power source object
         */
        public List<GARSAREXModule> GetGARSAREXModuleList()
        {
            return CollectGARSAREXModules();
        }
    }
}
