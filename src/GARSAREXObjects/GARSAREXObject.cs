using GARSAREX.ArcLink;
using System;

namespace GARSAREX.GARSAREXObjects
{
    /// <summary>
    /// Plain holder for the minimum identity read from a bus object: its id, vendor, embedded
    /// object number and class.
    /// </summary>
    public class GARSAREXObject
    {
        //////////////////////////////////////////////////////////////////////////////////////
        //  Constructors
        //////////////////////////////////////////////////////////////////////////////////////

        /* Constructor */
        public GARSAREXObject(int objectId, int vendorId, int embeddedObjectId, ObjectClass classEnumId)
        {
            ObjectId = objectId;
            VendorId = vendorId;
            EmbeddedObjectId = embeddedObjectId;
            ClassEnum = classEnumId;
        }

        //////////////////////////////////////////////////////////////////////////////////////
        //  Properties
        //////////////////////////////////////////////////////////////////////////////////////

        public static int ZALBERIX_VENDOR_ID = 1; /* Vendor ID for Zalberix Electric devices */
        public static int ZALBERIX_EXTENDED_ID = 2; /* Vendor ID for Zalberix Electric Extended Range devices */

        /* Read as Property */
        public int ObjectId { get; private set; }

        public int VendorId { get; private set; }

        public int EmbeddedObjectId { get; private set; }

        public ObjectClass ClassEnum { get; private set; }

        //////////////////////////////////////////////////////////////////////////////////////
        //  Public Methods
        //////////////////////////////////////////////////////////////////////////////////////

        /* Set object ID */
        public void SetObjectId(int objId)
        {
            ObjectId = objId;
        }

        /* Set object class */
        public void SetClassEnum(ObjectClass classId)
        {
            // Stored already normalized, unlike the constructor, which keeps the raw class as read
            // from the bus.
            ClassEnum = NormalizeClass(classId);
        }

        /* Function returns the normalized object class */
        public ObjectClass NormalizeObjectClass()
        {
            /* Boot devices don't do remapping so we return it as is */
            if (ClassEnum == ObjectClass.BootMaster ||
               ClassEnum == ObjectClass.BootSlave ||
               ClassEnum == ObjectClass.BootACDCSlave ||
               ClassEnum == ObjectClass.BootEnetSlave)
            {
                return ClassEnum;
            }
            else
            {
                // Clears the RemoteIOControllerMapping bits so a remapped object compares equal to
                // its plain class; boot classes skip this because their values must stay exact.
                return ClassEnum & (ObjectClass)~ObjectClass.RemoteIOControllerMapping;
            }
        }

        /* static Function returns the normalized object class */
        public static ObjectClass NormalizeClass(ObjectClass classId)
        {
            /* Boot devices don't do remapping so we return it as is */
            if (classId == ObjectClass.BootMaster ||
                classId == ObjectClass.BootSlave ||
                classId == ObjectClass.BootACDCSlave ||
                classId == ObjectClass.BootEnetSlave)
            {
                return classId;
            }
            else
            {
                // Same rule as NormalizeObjectClass, for callers holding only a class value.
                return classId & (ObjectClass)~ObjectClass.RemoteIOControllerMapping;
            }
        }
    }
}
