/*
 * Declares a cache contract that keys raw byte arrays by attribute id plus property id, with
 * IsCacheable to test an attribute first.
 */
namespace GARSAREX.GARSAREXObjects
{
    #region GarsarexCaching
    /// <summary>
    /// It has no access modifier, so it is internal to its assembly.
    /// </summary>
    interface IGarsarexCaching
    {
        bool IsCacheable(int attrId);
        void ResetCachedAttributes();
        bool HasCachedProperty(int attrId, int propertyId);
        byte[] GetCachedProperty(int attrId, int propertyId);
        byte[] SetCachedProperty(int attrId, int propertyId, byte[] value);
        byte[] UpdateCachedProperty(int attrId, int propertyId, byte[] value);
    }
    #endregion
}
