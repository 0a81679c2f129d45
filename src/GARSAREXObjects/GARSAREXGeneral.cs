/*
 * Caches raw property values of one ArcLink object in a two-level map, from attribute id to
 * GARSAREXAttribute and then from property id to bytes. The constructor decides which attribute
 * ids may be cached by scanning enums for members marked cacheable, and only those ids get slots.
 * Later reads and writes go through these slots. Derived classes add their own class-specific
 * slots the same way once this constructor has run.
 */
using System;
using System.Collections.Generic;
using GARSAREX.ArcLink;
using static GARSAREX.ArcLink.Attributes;

namespace GARSAREX.GARSAREXObjects
{
    public class GARSAREXGeneral : IGarsarexCaching
    {
        /// <summary>
        /// IsCacheable reports whether an id is present here, and that id's properties live in its
        /// attribute's PropList.
        /// </summary>
        internal Dictionary<int, GARSAREXAttribute> AttrList;
        public int ObjectId;
        public int ClassId;
        public int VendorId;
        public int ObjectNum;
        public string ClassName;

        public GARSAREXGeneral(int objectId, GARSAREX.ArcLink.ObjectClass classEnumId, int objVendorId, int embeddedObjNum)
        {
            ObjectId = objectId;
            ClassId = (int)classEnumId;
            VendorId = objVendorId;
            ObjectNum = embeddedObjNum;

            AttrList = new Dictionary<int, GARSAREXAttribute>();

            // Null when the class id has no named enum member.
            ClassName = Enum.GetName(classEnumId.GetType(), classEnumId);

            foreach (General item in Enum.GetValues(typeof(General)))
            {
                if (ShouldCache(item) && !AttrList.ContainsKey((int)item))
                    AttrList.Add((int)item, new GARSAREXAttribute());
            }

            if (objVendorId == 1 && embeddedObjNum == 0)
            {
                // we're a module
                foreach (Module item in Enum.GetValues(typeof(Module)))
                {
                    if (ShouldCache(item) && !AttrList.ContainsKey((int)item))
                        AttrList.Add((int)item, new GARSAREXAttribute());
                }
            }
        }

        /// <summary>
        /// True only when the enum member carries GARSAREXCacheable. Values with no named member,
        /// and any reflection failure, return false.
        /// </summary>
        public bool ShouldCache(System.Enum enumAttr)
        {
            try
            {
                System.Type eType = enumAttr.GetType();
                string eName = Enum.GetName(enumAttr.GetType(), enumAttr);
                // Enum.GetName yields null for an unnamed value, which makes GetField throw, and
                // the catch turns that into false.
                System.Reflection.FieldInfo field = eType.GetField(eName);
                if (null != field)
                {
                    Object[] attrArray = field.GetCustomAttributes(typeof(GARSAREX.ArcLink.Attributes.GARSAREXCacheable), false);
                    if (attrArray != null && attrArray.Length > 0) return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        public void ResetCachedAttributes()
        {
            // Clears the cached values but keeps every slot, so IsCacheable gives the same answers
            // afterwards.
            foreach (GARSAREXAttribute attr in AttrList.Values)
            {
                attr.ResetPropertyList();
            }
        }

        public bool IsCacheable(int attrId)
        {
            return AttrList.ContainsKey(attrId);
        }

        public bool HasCachedProperty(int attrId, int propertyId)
        {
            if (AttrList.ContainsKey(attrId) && AttrList[attrId].PropList.ContainsKey(propertyId))
                return true;

            return false;
        }

        /// <summary>
        /// A miss returns an empty array, which looks the same as a cached empty value, so call
        /// HasCachedProperty to tell them apart.
        /// </summary>
        public byte[] GetCachedProperty(int attrId, int propertyId)
        {
            if (AttrList.ContainsKey(attrId) && AttrList[attrId].PropList.ContainsKey(propertyId))
                return AttrList[attrId].PropList[propertyId];

            return new byte[0];
        }

        /// <summary>
        /// Adds or overwrites the value and returns what it stored. attrId must already have a
        /// slot, or the indexer in the else branch throws KeyNotFoundException.
        /// </summary>
        public byte[] SetCachedProperty(int attrId, int propertyId, byte[] value)
        {
            if (AttrList.ContainsKey(attrId) && AttrList[attrId].PropList.ContainsKey(propertyId))
                AttrList[attrId].PropList[propertyId] = value;
            else
                AttrList[attrId].PropList.Add(propertyId, value);

            return value;
        }

        /// <summary>
        /// Only overwrites an existing entry. A missing attribute or property adds nothing and
        /// returns an empty array instead of the value.
        /// </summary>
        public byte[] UpdateCachedProperty(int attrId, int propertyId, byte[] value)
        {
            if (AttrList.ContainsKey(attrId) && AttrList[attrId].PropList.ContainsKey(propertyId))
                AttrList[attrId].PropList[propertyId] = value;
            else
                return new byte[0];

            return value;
        }
    }
}
