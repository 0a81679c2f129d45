using System;
using GARSAREX.Support;

namespace GARSAREX.ArcLink
{
    /* This class encapsulates the basic weld procedure data common to all revisions
     * Any changes here will brake any exiting UI and business logic
     */
    public class WeldProcedureDataCommon
    {
        /* Member variables contained in Procedure Header */
        public UInt16 modeNumber;
        public ModeDescriptor modeDescriptor;
        public UInt16 processType;
        public Int16 workpointLowLim;
        public Int16 workpointHighLim;

        public WireType wireType;
        public WireSize wireSize;
        public GasType gasType;
        public string processName;
        public string processDescr;
        public string gasDescr;

        /* Since this object can be many different sizes depending on
         * what file rev it represents this ByteCount variable tells us
         * how many bytes we actually have or have access to
         */
        protected int bytePtr;

        /* CTOR */
        public WeldProcedureDataCommon()
        {
            // Stays 0 unless a derived class advances it, so GetSize on this base object returns
            // 0.
            this.bytePtr = 0;
        }

        /* Return number of bytes in object */
        public int GetSize()
        {
            return this.bytePtr;
        }

        /// <summary>
        /// This function converts English wire sizes such as 'size_p120' to a
        /// wire size that a user would expect to see such as 'size_3p2mm'.
        /// This function may need to change if new wire sizes are introduced
        /// at a later date.
        /// Note that this conversion is necessary for displaying wire size in
        /// metric sizes with English increments such as '3.2mm(.120")'. 
        /// </summary>
        /// <param name="englishWireSize">Actual wire size stored in procedure</param>
        /// <returns>Metric wire size in English increment for UI display</returns>
        public static WireSize ConvertWireSizeToMetricForUIDisplay(WireSize englishWireSize)
        {
            // Any size not listed below, including sizes already metric, comes back unchanged.
            WireSize metricWireSize = englishWireSize;

            switch (englishWireSize)
            {
                case WireSize.size_NA:
                    metricWireSize = WireSize.size_NA;
                    break;
                case WireSize.size_None:
                    metricWireSize = WireSize.size_None;
                    break;
                case WireSize.size_p025:
                    metricWireSize = WireSize.size_0p6mm;
                    break;
                case WireSize.size_p030:
                    metricWireSize = WireSize.size_0p8mm;
                    break;
                // 1.0mm metric size in 2 English increments
                case WireSize.size_p035:
                case WireSize.size_p040:
                    metricWireSize = WireSize.size_1p0mm;
                    break;
                // 1.2mm metric size in 2 English increments
                case WireSize.size_p045:
                case WireSize.size_3_64:
                    metricWireSize = WireSize.size_1p2mm;
                    break;
                case WireSize.size_p052:
                    metricWireSize = WireSize.size_1p4mm;
                    break;
                // 1.6mm metric size in 2 English increments
                case WireSize.size_p068:
                case WireSize.size_1_16: 
                    metricWireSize = WireSize.size_1p6mm;
                    break;
                // 2.0mm metric size in 2 English increments
                case WireSize.size_p072:
                case WireSize.size_5_64:
                    metricWireSize = WireSize.size_2p0mm;
                    break;
                // size_3_32 and size_7_64 map to different metric sizes, 2.4mm and 2.5mm, so each
                // round-trips exactly.
                case WireSize.size_3_32:
                    metricWireSize = WireSize.size_2p4mm;
                    break;
                // 2.5mm metric size is a wire size in and of itself
                case WireSize.size_7_64:
                    metricWireSize = WireSize.size_2p5mm;
                    break;
                // 3.2mm metric size in 2 English increments
                case WireSize.size_p120:
                case WireSize.size_1_8:
                    metricWireSize = WireSize.size_3p2mm;
                    break;
                case WireSize.size_5_32:
                    metricWireSize = WireSize.size_4p0mm;
                    break;
                case WireSize.size_3_16:
                    metricWireSize = WireSize.size_5p0mm;
                    break;
                case WireSize.size_7_32:
                    metricWireSize = WireSize.size_5p6mm;
                    break;
                case WireSize.size_1_4:
                    metricWireSize = WireSize.size_6p3mm;
                    break;
                // If none of the conditions match it's probably because the
                // size was updated in the enum but this class was not updated.
                default:
                    metricWireSize = englishWireSize;
                    break;
            }

            return metricWireSize;
        }

        /// <summary>
        /// This function converts metric wire sizes such as 'size_1p2mm' to a
        /// wire size that a user would expect to see such as 'size_p045'.
        /// This function may need to change if new wire sizes are introduced
        /// at a later date.
        /// Note that this conversion is necessary for displaying wire size in
        /// English sizes with metric increments such as '.045"(1.2mm)'. 
        /// Also note that only '045' supports 3 English sizes in the same
        /// metric increment.  Thus the metric 1.2mm size will default to '045'
        /// unless convertToFraction is true.
        /// For this reason only in situations where 1.2mm and 3_64 are both
        /// options (e.g. for drop-down list) should this function be called
        /// with convertToFraction = true.  Otherwise, calls should be preceded
        /// with convertToFraction = false.
        /// 
        /// In some cases, you also need to convert the 'Add' display size to 
        /// match the UI combo box options.  For example, when you call 'Add'
        /// after selecting '.068(1.6mm)' on the UI combobox it will add a procedure
        /// to the procedures file with English wire size set to 'size_1_16' (not
        /// 'size_p068) because the call came from the .068 or 1_16 drop-down option
        /// - not from a default option of the 'Add' button.  For this reason,
        /// the default english wire size should not be used to populate the 
        /// '.068(1.6mm)' drop-down box in the first place; but if partial
        /// wire size information is needed when adding a new procedure, the 
        /// convertToFraction argument will perform the necessary correction.
        /// 
        /// </summary>
        /// <param name="metricWireSize">Actual wire size stored in procedure</param>
        /// <param name="convertToFraction">Use with a "false" for "1.2" for all ops 
        /// except to update a drop-down list that has both an english '045' and
        /// a english '3_64' option.</param>
        /// <returns>English wire size in metric increment for UI display</returns>
        public static WireSize ConvertWireSizeToEnglishForUIDisplay(WireSize metricWireSize, bool convertToFraction = false)
        {
            // Inputs not listed, including English sizes, come back unchanged, so calling this
            // twice is harmless.
            WireSize englishWireSize = metricWireSize;

            switch (metricWireSize)
            {
                case WireSize.size_NA:
                    englishWireSize = WireSize.size_NA;
                    break;
                case WireSize.size_None:
                    englishWireSize = WireSize.size_None;
                    break;
                case WireSize.size_0p6mm:
                    englishWireSize = WireSize.size_p025;
                    break;
                case WireSize.size_0p8mm:
                    englishWireSize = WireSize.size_p030;
                    break;
                // 1.0 metric size in 2 English increments
                case WireSize.size_1p0mm:
                    {
                        // Not only 1.2mm: 1.0, 1.2, 1.6, 2.0 and 3.2mm all pick the decimal form
                        // by default and the fraction or other form when convertToFraction is
                        // true.
                        if(convertToFraction == false)
                            englishWireSize = WireSize.size_p040;
                        else
                            englishWireSize = WireSize.size_p035;
                        break;
                    }
                // 1.2 metric size in 2 English increments
                case WireSize.size_1p2mm:
                    {
                        if (convertToFraction == false)
                            englishWireSize = WireSize.size_p045;
                        else
                            englishWireSize = WireSize.size_3_64;
                        break;
                    }
                case WireSize.size_1p4mm:
                    englishWireSize = WireSize.size_p052;
                    break;
                // 1.6 metric size in 2 English increments
                case WireSize.size_1p6mm:
                    {
                        if (convertToFraction == false)
                            englishWireSize = WireSize.size_p068;
                        else
                            englishWireSize = WireSize.size_1_16;
                        break;
                    }
                // 2.0 metric size in 2 English increments
                case WireSize.size_2p0mm:
                    {
                        if (convertToFraction == false)
                            englishWireSize = WireSize.size_p072;
                        else
                            englishWireSize = WireSize.size_5_64;
                        break;
                    }
                case WireSize.size_2p4mm:
                    englishWireSize = WireSize.size_3_32;
                    break;
                // 2.5mm metric size is a wire size in and of itself
                case WireSize.size_2p5mm:
                    englishWireSize = WireSize.size_7_64;
                    break;
                // 3.2 metric size in 2 English increments
                case WireSize.size_3p2mm:
                    {
                        if (convertToFraction == false)
                            englishWireSize = WireSize.size_p120;
                        else
                            englishWireSize = WireSize.size_1_8;
                        break;
                    }
                case WireSize.size_4p0mm:
                    englishWireSize = WireSize.size_5_32;
                    break;
                case WireSize.size_5p0mm:
                    englishWireSize = WireSize.size_3_16;
                    break;
                case WireSize.size_5p6mm:
                    englishWireSize = WireSize.size_7_32;
                    break;
                case WireSize.size_6p3mm:
                    englishWireSize = WireSize.size_1_4;
                    break;
                // If none of the conditions match it's probably because the
                // size was updated in the enum but this class was not updated.
                default:
                    englishWireSize = metricWireSize;
                    break;
            }

            return englishWireSize;
        }
    }
}
