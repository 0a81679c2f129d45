/*
 * Holds the cached property values of one attribute, keyed by property id.
 */
using System.Collections.Generic;

namespace GARSAREX.GARSAREXObjects
{
    public class GARSAREXAttribute
    {
        public Dictionary<int, byte[]> PropList;

        public GARSAREXAttribute()
        {
            PropList = new Dictionary<int, byte[]>();
        }

        public void ResetPropertyList()
        {
            // Replaces the dictionary rather than clearing it, and leaves an already empty list as
            // is.
            if (PropList.Count > 0)
            {
                PropList = new Dictionary<int, byte[]>();
            }
        }
    }

}
