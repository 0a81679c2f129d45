/*
 * Wraps ArcLink weld-controller actions that list gas mixes by index and search the weld-mode
 * table by criteria, each sent as a cnx.Action call on one object. Searches page through their
 * results. Each request carries a start index, a page size of 0x40 and tagged criteria, and the
 * reply is a run of 2-byte mode IDs. The next request starts one past the last ID received, and
 * the search stops once a page comes back short. GetGasMixMap and GetModeGasMixMap combine the
 * two, using a gas mix's position in the GetAllGasMixes list as its ID in the search.
 */
using GARSAREX.ArcLink;
using System;
using System.Collections.Generic;
using System.Text;

namespace GARSAREX
{
    public class FlexibleWeldTableSearchRequest
    {
        /// <summary>
        /// Subscript digits used to rewrite formulas; index 2 gives the subscript two that is put
        /// into gas mix names.
        /// </summary>
        private static readonly string[] SubScriptChar = { "₀", "₁", "₂", "₃", "₄", "₅", "₆", "₇", "₈", "₉", "₁₀", "₁₁", "₁₂", "₁₃" };

        /// <summary>
        /// Tag bytes that come before each criterion value in a search request. As WeldModeSearch
        /// builds them, the value after the tag is 2 bytes for GAS_MIX, 8 bytes for MODE_DESCR and
        /// 1 byte for every other tag.
        /// </summary>
        public enum FlexibleSearchType : int
        {
            MODE_DESCR = 0,
            PROC_TYPE = 1,
            WIRE_TYPE = 2,
            WIRE_SIZE = 3,
            GAS_TYPE = 4,
            CATEGORY = 5,
            GAS_MIX = 6
        };

        public FlexibleWeldTableSearchRequest()
        {
        }

        /// <summary>ArcLink command to obtain a list of weld modes that support a given gas mix.</summary>
        /// <param name="gasMix">The gas mix ID</param>
        public static List<UInt16> GetGasMixWeldModeInfo(GARSAREX_Connection cnx, Int32 obj, UInt16 gasMix)
        {
            List<UInt16> gasMixModes = new List<UInt16>();
            byte[] data = new byte[6];
            UInt16 recordStart = 0;
            byte maxRecords = 0x40;
            byte count;

            do
            {
                // Copy the starting offset to the record request
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(recordStart)), 0, data, 0, sizeof(UInt16));

                data[2] = maxRecords;
                data[3] = (byte)FlexibleWeldTableSearchRequest.FlexibleSearchType.GAS_MIX;
                // The request is six bytes: start index, page size, the GAS_MIX tag and the 2-byte
                // gas mix ID, with each multi-byte value passed through Functions.conv_endian.
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(gasMix)), 0, data, 4, sizeof(UInt16));

                byte[] returnData = cnx.Action(obj, GARSAREX.ArcLink.Actions.WeldController.FlexibleWeldModeSearch, data);

                // The reply holds one 2-byte ID per mode, so a 128-byte reply gives 64 IDs, which
                // is a full page and leads to another request. If those IDs end at 130, the next
                // request starts at 131. A reply with fewer than 64 IDs ends the loop.
                count = (byte)(returnData.Length / sizeof(UInt16));

                for (int i = 0; i < count; ++i)
                {
                    gasMixModes.Add(Functions.conv_endian(BitConverter.ToUInt16(returnData, i * sizeof(UInt16))));
                }

                // Were there any weld modes for this gas mix?
                // Should we stop looking for more?
                if (gasMixModes.Count == 0)
                {
                    // An empty first page returns an empty list. The check counts every ID
                    // gathered so far, so an empty later page is ended by the loop condition
                    // instead.
                    break;
                }

                // Adjust the next sequential weld mix ID we should look for (move beyond the last one we found)
                recordStart = (UInt16)(gasMixModes[gasMixModes.Count - 1] + 1);
            }
            while (count == maxRecords);

            return gasMixModes;
        }

        /// <summary>
        /// Queries the Power Wave device to get the gas mix in string format
        /// </summary>
        /// <param name="gasMix">The gas mix to query</param>
        /// <returns>The gas mix as a string</returns>
        public static string GetGasMixIDString(GARSAREX_Connection cnx, Int32 obj, UInt16 gasMix)
        {
            string gasMixString = "";
            byte[] arg = new byte[2];

            try
            {
                // Only the 2-byte gas mix index is sent; the reply is the name as ASCII and may be
                // padded with NULs.
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(gasMix)), 0, arg, 0, sizeof(UInt16));
                byte[] result = cnx.Action(obj, GARSAREX.ArcLink.Actions.WeldController.GetGasMixIDString, arg);

                gasMixString = System.Text.Encoding.ASCII.GetString(result, 0, result.Length);
                gasMixString = gasMixString.TrimEnd((Char)0);
                // Only the literal "O2" is rewritten, so a name containing "CO2" shows "CO₂".
                gasMixString = gasMixString.Replace("O2", "O" + SubScriptChar[2]);
            }
            catch (ArcLinkError ex)
            {
                // An ArcLinkError from the action goes to the caller; this method has no fallback
                // name.
                throw ex;
            }

            return gasMixString;
        }

        /// <summary>
        /// Lists the gas mixes that have at least one weld mode matching the optional filters,
        /// keyed by their position in GetAllGasMixes. It runs one search per gas mix, and each
        /// search may take several paged requests.
        /// </summary>
        public static Dictionary<Int32, String> GetGasMixMap(GARSAREX_Connection cnx, Int32 objectId, WeldProcessType? processType = null, Int32? category = null, WireType? wireType = null, WireSize? wireSize = null)
        {
            List<String> gasMixes = GetAllGasMixes(cnx, objectId);
            Dictionary<Int32, String> gasMixMap = new Dictionary<Int32, String>();

            for (int i = 0; i < gasMixes.Count; ++i)
            {
                if (WeldModeSearch(cnx, objectId, processType, i, wireType, wireSize, category).Count > 0)
                {
                    gasMixMap.Add(i, gasMixes[i]);
                }
            }

            return gasMixMap;
        }

        /// <summary>
        /// Maps each weld mode ID to the name of a gas mix it supports by searching on every gas
        /// mix in turn. Dictionary.Add throws ArgumentException if one mode is returned for two gas
        /// mixes, so each mode must come back for only one mix.
        /// </summary>
        public static Dictionary<Int32, String> GetModeGasMixMap(GARSAREX_Connection cnx, Int32 objectId)
        {
            List<String> gasMixes = GetAllGasMixes(cnx, objectId);
            Dictionary<Int32, String> gasMixMap = new Dictionary<Int32, String>();

            for (int i = 0; i < gasMixes.Count; ++i)
            {
                foreach (UInt16 mode in WeldModeSearch(cnx, objectId, gasMix: i))
                {
                    gasMixMap.Add(mode, gasMixes[i]);
                }
            }

            return gasMixMap;
        }

        /// <summary>
        /// Returns the mode IDs the device reports for the criteria given. Null criteria are left
        /// out of the request, so with none given the request carries only the start index and the
        /// page size.
        /// </summary>
        public static List<UInt16> WeldModeSearch(GARSAREX_Connection cnx, Int32 obj, WeldProcessType? processType = null, Int32? gasMix = null,
            WireType? wireType = null, WireSize? wireSize = null, Int32? category = null, UInt32? modeDesc = null, UInt32? modeDescCare = null, GasType? gasType = null)
        {
            List<UInt16> validModes = new List<UInt16>();
            List<byte> arg = new List<byte>();
            UInt16 idx = 0;
            byte maxRecords = 0x40;
            byte count = 0;

            do
            {
                // Create the arg: index (2 bytes), maxRecords (1 byte), searchType (1 byte), value (2 bytes)
                arg.Clear();

                // Add the weld mode index of the search
                // The search results are sorted in ascending order by weld mode index
                arg.AddRange(BitConverter.GetBytes(Functions.conv_endian(idx)));

                // Add the maximum records to be returned in this transaction
                arg.Add(maxRecords);

                // Each criterion that is present is added as its tag byte followed by its value,
                // so several criteria can be combined in one request.
                if (gasMix != null)
                {
                    arg.Add(Convert.ToByte(FlexibleSearchType.GAS_MIX));
                    arg.AddRange(BitConverter.GetBytes(Functions.conv_endian((UInt16)gasMix)));
                }

                if (processType != null)
                {
                    arg.Add(Convert.ToByte(FlexibleSearchType.PROC_TYPE));
                    arg.Add(Convert.ToByte(processType));
                }

                if (wireType != null)
                {
                    arg.Add(Convert.ToByte(FlexibleSearchType.WIRE_TYPE));
                    arg.Add(Convert.ToByte(wireType));
                }

                if (wireSize != null)
                {
                    arg.Add(Convert.ToByte(FlexibleSearchType.WIRE_SIZE));
                    arg.Add(Convert.ToByte(wireSize));
                }

                // Category is sent only together with a GMAW process type; with any other process
                // type, or none, it is ignored.
                if (processType == WeldProcessType.GMAW && category != null)
                {
                    arg.Add(Convert.ToByte(FlexibleSearchType.CATEGORY));
                    arg.Add(Convert.ToByte(category));
                }

                // MODE_DESCR needs both values; if only one of them is given, neither is sent.
                if (modeDesc != null && modeDescCare != null)
                {
                    arg.Add(Convert.ToByte(FlexibleSearchType.MODE_DESCR));
                    arg.AddRange(BitConverter.GetBytes(Functions.conv_endian((UInt32)modeDesc)));
                    arg.AddRange(BitConverter.GetBytes(Functions.conv_endian((UInt32)modeDescCare)));
                }

                if (gasType != null)
                {
                    arg.Add(Convert.ToByte(FlexibleSearchType.GAS_TYPE));
                    arg.Add(Convert.ToByte(gasType));
                }

                byte[] returnData = cnx.Action(obj, GARSAREX.ArcLink.Actions.WeldController.FlexibleWeldModeSearch, arg.ToArray());

                // Paging works as in GetGasMixWeldModeInfo: a full page of 64 IDs leads to another
                // request that starts one past the last ID.
                count = (byte)(returnData.Length / sizeof(UInt16));

                for (int i = 0; i < count; ++i)
                {
                    validModes.Add(Functions.conv_endian(BitConverter.ToUInt16(returnData, i * sizeof(UInt16))));
                }

                // Were there any weld modes for this search?
                // Should we stop looking for more?
                if (validModes.Count == 0)
                {
                    break;
                }

                // Adjust the next sequential weld mix ID we should look for (move beyond the last one we found)
                idx = (UInt16)(validModes[validModes.Count - 1] + 1);
            }
            while (count == maxRecords);

            return validModes;
        }

        /// <summary>
        /// Fetches gas mix names for indexes 0, 1, 2 and onward until a name comes back empty or
        /// the action throws. Because it stops at the first gap, each name's position in the list
        /// equals its device index.
        /// </summary>
        public static List<String> GetAllGasMixes(GARSAREX_Connection cnx, Int32 objectId)
        {
            List<string> gasMixList = new List<string>();
            String gasMix = "";
            UInt16 index = 0;
            byte[] arg = new byte[2];

            do
            {
                try
                {
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian(index)), 0, arg, 0, sizeof(UInt16));
                    byte[] result = cnx.Action(objectId, GARSAREX.ArcLink.Actions.WeldController.GetGasMixIDString, arg);

                    gasMix = System.Text.Encoding.ASCII.GetString(result, 0, result.Length);
                    gasMix = gasMix.TrimEnd((Char)0);
                    // Same "O2" rewrite as GetGasMixIDString, with the subscript character written
                    // directly.
                    gasMix = gasMix.Replace("O2", "O₂");

                    if (!String.IsNullOrEmpty(gasMix))
                        gasMixList.Add(gasMix);
                    index++;
                }
                catch
                {
                    // Any exception, not only ArcLinkError, ends the scan quietly and keeps the
                    // names gathered so far.
                    gasMix = "";
                }
            } while (!String.IsNullOrEmpty(gasMix));

            return gasMixList;
        }
    }
}
