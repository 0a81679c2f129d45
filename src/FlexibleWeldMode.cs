/*
 * Holds a table of 16-bit gas mix IDs keyed by 16-bit values, created empty.
 */
using System;
using System.Collections.Generic;

namespace GARSAREX
{
    public class FlexibleWeldMode
    {
        public Dictionary<UInt16, UInt16> GasMixIDs;

        public FlexibleWeldMode()
        {
            GasMixIDs = new Dictionary<ushort, ushort>();
        }
    }
}
