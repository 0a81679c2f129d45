using GARSAREX.ArcLink;
using System;
using System.Collections.Generic;

namespace GARSAREX.GARSAREXObjects
{
    /* This class encapsulates the GARSAREX module information */
    public class GARSAREXModule 
    {
        //////////////////////////////////////////////////////////////////////////////////////
        //  Constructors
        //////////////////////////////////////////////////////////////////////////////////////
        public GARSAREXModule(int baseId, int vendorId, int ssn, int dips = -1)
        {
            ModuleId = baseId;
            VendorId = vendorId;
            SiliconSerialNum = ssn;
            Dips = dips;
            _embeddedObjects = new List<GARSAREXObject>();
        }

        //////////////////////////////////////////////////////////////////////////////////////
        //  Properties
        //////////////////////////////////////////////////////////////////////////////////////
        /* Read as Property */

        // these are protected so a derived class can create them from another 
        // assembly
        public int ModuleId { get;  protected set; }
        public int VendorId { get;  protected set; }
        public int SiliconSerialNum { get;  protected set; }
        public int Dips { get;  protected set; }

        /* This is a list of GARSAREX objects that are embedded in the module.  For instance
         * a super 350 has a Weld Controller, Analog IO, etc as embedded objects.
         */
        protected List<GARSAREXObject> _embeddedObjects;

        public List<GARSAREXObject> EmbeddedObjects {
            get { return _embeddedObjects; }
        }   

        public String ModuleModelNumber { get; protected set; }

        public String ModuleModelName { get; protected set; }

        /* Module details */
        public UInt32 BoardID { get; protected set; }
        public String BoardSerialNumber { get; protected set; }

        //////////////////////////////////////////////////////////////////////////////////////
        //  Public Methods
        //////////////////////////////////////////////////////////////////////////////////////
                
        /* Fill in the specific object information */
        public virtual void ReadModuleInfo(GARSAREX_Connection conn, bool reThrow = false)
        {
            try
            {
                /* Read Module details */
                ModuleModelNumber = conn.ReadStringAttribute(ModuleId, Attributes.General.ModuleModelNumber);
                ModuleModelName = conn.ReadStringAttribute(ModuleId, Attributes.General.ModuleModelName);
                BoardID = conn.ReadShortAttribute(ModuleId, Attributes.Module.BoardID);
                BoardSerialNumber = conn.ReadStringAttribute(ModuleId, Attributes.Module.BoardSerialNumber);
            }
            catch (Exception e)
            {
                if (reThrow) { throw e; }
            }
        }

        /* add an object to this module */
        public void AddObject(GARSAREXObject anObj)
        {
            /* if this object is already in our list remove it */
            GARSAREXObject existing = _embeddedObjects.Find((obj) => obj.ObjectId == anObj.ObjectId);
            if (null != existing ) { _embeddedObjects.Remove(existing); }

            /* now add this object */
            _embeddedObjects.Add(anObj);
        }

        /* remove all objects */
        public void RemoveAllObjects()
        {
            _embeddedObjects = new List<GARSAREXObject>();
        }
    }
}
