/*
 * Measures the resistance and inductance of a weld output circuit by firing one current pulse into
 * shorted outputs and analysing the recorded trace. DoTest finds the sequencer and controller
 * objects and makes sure a test weld mode is loaded. It then reads pulse settings and a
 * voltage-drop table from the controller, or falls back to tables chosen by software version. It
 * records voltage, current and weld state through high speed acquisition channels or the
 * controller's trace memory, and hands the samples to ProcessData. ProcessData locates the pulse
 * by its state changes, averages V/I for resistance and balances lost energy against the fall in
 * current for inductance, storing both in properties. DoTest then writes a log and returns current
 * against windowed inductance.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using GARSAREX.ArcLink;

namespace GARSAREX
{
    /// <summary>
    /// Instances hold the fallback voltage-drop tables built in the constructor, plus Resistance
    /// and Inductance from the most recent ProcessData run that got far enough to set them.
    /// </summary>
    public class InductanceTest
    {

        /// <summary>
        /// Message texts for the ApplicationException instances that DoTest and ProcessData throw;
        /// callers see one of these as the exception message.
        /// </summary>
        public static class ApplicationExceptions
        {
            public static readonly string WSNotFound = "Could not find a Weld Sequencer in the system.";
            public static readonly string WCNotFound = "Could not find a Weld Controller in the system.";
            public static readonly string WeldDAQNotSupported = "No support for high speed data acquisition.";
            public static readonly string WeldModeNotFound = "Could not find the Weld Mode for Inductance Test.";
            public static readonly string RawVoltageChannelNotFound = "Could not find Raw Voltage trace channel.";
            public static readonly string RawCurrentChannelNotFound = "Could not find Raw Current trace channel.";
            public static readonly string WeldModeStateChannelNotFound = "Could not find Weld Mode State trace channel.";
            public static readonly string NoTraceData = "The internal trace returned no data.";
            public static readonly string WeldModeFileNoFound = "Could not find Inductance Test weld mode file.";
            public static readonly string TooFewPoints = "Too few points in the acquired trace.";
            public static readonly string StartingRecordNotFound = "Could not find suitable starting record. Verify that machine outputs are shorted.";
            public static readonly string State2To3TransitonNotFound = "Could not find State 2 to 3 transition.";
            public static readonly string StoppingPointNotFound = "Could not find inductance stopping point.";
            public static readonly string InsufficientData = "Not enough data to calculate inductance.";
        }

        //voltage drop arrays defined loading with different xfmrs
        private voltageDrop voltageDrop300;
        private voltageDrop voltageDrop355;
        private voltageDrop voltageDrop455;
        private voltageDrop voltageDrop455STT;
        private voltageDrop voltageDrop655;
        private voltageDrop voltageDrop1000;
        private voltageDrop voltageDropPipeFab;

        /// <summary>
        /// One row of DoTest's result: i is the current at the start of a window of about 0.5 ms,
        /// and h is that window's inductance already multiplied by 1E6.
        /// </summary>
        struct InductanceTestResultPoint
        {
            public double i;
            public double h;
            public InductanceTestResultPoint(double i, double h)
            {
                this.i = i;
                this.h = h;
            }
        }

        /// <summary>
        /// Pulse settings and voltage-drop table for one test. Field initializers run before the
        /// constructor body, so the arrays get 16 slots and I_start and I_end come out as 270 and
        /// 150 A from the default pulse_level of 300. DoTest then overwrites these values from the
        /// controller or from the fallback tables.
        /// </summary>
        class InductanceTestParameters
        {
            public double pulse_level = 300;
            public double pulse_duration = 100;
            public double pulse_off_duration = 50;

            public double I_start;
            public double I_end;

            public double R_check_start_point = 50;
            public double R_check_end_point = 90;

            /// <summary>
            /// Count of table entries that VoltageDropLerp scans; it must be at least two and no
            /// larger than either array.
            /// </summary>
            public int number_of_points = 16;

            public double[] amperage;
            public double[] voltage;
            public InductanceTestParameters()
            {
                amperage = new double[number_of_points];
                voltage = new double[number_of_points];
                I_start = pulse_level * 0.9;
                I_end = pulse_level * 0.5;
            }
        }

        /// <summary>
        /// One trace sample: v and i come from the voltage and current sources, state is the weld
        /// mode state, and di is the backward difference of i over the sample period.
        /// </summary>
        struct InductanceTestDataPoint
        {
            public double v;
            public double i;
            public double di;
            public byte state;
        }

        /// <summary>
        /// Table of current against voltage drop with matching amperage and vdrop arrays. The
        /// fallback in DoTest sizes by the arrays' own length rather than numVoltageDropPoints, so
        /// a table may have more entries, as the six-point voltageDropPipeFab does.
        /// </summary>
        class voltageDrop
        {
            public const int numVoltageDropPoints = 5;
            public double[] amperage;
            public double[] vdrop;
            public voltageDrop(double[] a, double[] vd)
            {
                amperage = a;
                vdrop = vd;
            }
        };

        /// <summary>
        /// Builds the fallback tables used when the controller's parameters can't be read. All
        /// share the breakpoints 1, 50, 100, 200 and 300, and voltageDropPipeFab adds 1000.
        /// Amperage has to rise along each table for VoltageDropLerp to interpolate.
        /// </summary>
        public InductanceTest()
        {
            //value fields of voltage drop arrays with different loads
            voltageDrop300 = new voltageDrop(new double[] { 1, 50, 100, 200, 300 }, new double[] { 0.700, 0.900, 1.050, 1.200, 1.250 });
            voltageDrop355 = new voltageDrop(new double[] { 1, 50, 100, 200, 300 }, new double[] { 0.700, 0.900, 1.000, 1.100, 1.150 });
            voltageDrop455 = new voltageDrop(new double[] { 1, 50, 100, 200, 300 }, new double[] { 0.700, 0.850, 0.950, 1.000, 1.050 });
            voltageDrop455STT = new voltageDrop(new double[] { 1, 50, 100, 200, 300 }, new double[] { 1.700, 1.850, 2.00, 2.200, 2.300 });
            voltageDrop655 = new voltageDrop(new double[] { 1, 50, 100, 200, 300 }, new double[] { 0.700, 0.800, 0.850, 0.900, 0.950 });
            voltageDrop1000 = new voltageDrop(new double[] { 1, 50, 100, 200, 300 }, new double[] { 1.450, 1.550, 1.680, 1.800, 1.900 });
            voltageDropPipeFab = new voltageDrop(new double[] { 1, 50, 100, 200, 300, 1000 }, new double[] { 1.22, 1.34, 1.44, 1.65, 1.77, 2.60 });
        }

        /// <summary>
        /// Linear interpolation of voltage drop at curPoint amps over param's tables, extrapolating
        /// from the end segments outside them. The loop leaves upperIndex at the first breakpoint
        /// not below curPoint and lowerIndex at the one before it. With the 355 table and curPoint
        /// 150, lower is 2 (100 A, 1.0 V) and upper is 3 (200 A, 1.1 V). That gives a slope of
        /// 0.001 and a result of 1.0 - 0.1 + 0.15 = 1.05 V. Two equal adjacent amperages would give
        /// a zero divisor.
        /// </summary>
        private double VoltageDropLerp(InductanceTestParameters param, double curPoint)
        {
            int lowerIndex = -1;
            int upperIndex = -1;

            for (int i = 0; i < param.number_of_points; i++)
            {
                if (curPoint > param.amperage[i])
                {
                    lowerIndex = i;
                }
                if (curPoint <= param.amperage[i])
                {
                    upperIndex = i;
                    break;
                }
            }

            // curPoint is at or below the first breakpoint, so the first segment is extended; for
            // example, 0.5 A on the 355 table gives about 0.698 V.
            if (lowerIndex == -1)
            {
                lowerIndex = 0;
                upperIndex = 1;
            }
            // curPoint is above every breakpoint, so the last segment is extended; for example,
            // 400 A on the 355 table gives 1.1 + 0.0005 * 200 = 1.2 V.
            if (upperIndex == -1)
            {
                lowerIndex = param.number_of_points - 2;
                upperIndex = param.number_of_points - 1;
            }
            double slope = (param.voltage[upperIndex] - param.voltage[lowerIndex]) / (param.amperage[upperIndex] - param.amperage[lowerIndex]);
            return param.voltage[lowerIndex] - slope * param.amperage[lowerIndex] + slope * curPoint;
        }

        /// <summary>
        /// Picks a table by substring match on the software version string. Branches are tested in
        /// order and the first match wins; any other string gets voltageDrop455.
        /// </summary>
        private voltageDrop GetVoltageDropBySNumber(string sNumber)
        {
            if (sNumber.Contains("S25615") || sNumber.Contains("S25504"))
            {
                //Bach 455 PFT or CX
                return voltageDrop455STT;
            }
            else if (sNumber.Contains("S26037") || sNumber.Contains("S25845"))
            {
                return voltageDrop1000;
            }
            else if (sNumber.Contains("S25777") || sNumber.Contains("S25685") || sNumber.Contains("S25386") || sNumber.Contains("S25418") || sNumber.Contains("S24832"))
            {
                //Drake 355 or StarTrans or 355 HE
                return voltageDrop355;
            }
            else if (sNumber.Contains("S24991"))
            {
                return voltageDrop655;
            }
            else if (sNumber.Contains("S25290"))
            {
                return voltageDrop300;
            }
            else if (sNumber.Contains("S33329"))
            {
                return voltageDropPipeFab;
            }
            else
            {
                return voltageDrop455;
            }
        }

        /// <summary>
        /// Matches the same two codes that select voltageDrop455STT above, so the two lists have to
        /// change together.
        /// </summary>
        private bool IsSTTBySNumber(string sNumber)
        {
            return (sNumber.Contains("S25615") || sNumber.Contains("S25504"));
        }

        /// <summary>
        /// Pulse level for the fallback path only: 600 for the two codes that select
        /// voltageDrop1000, otherwise 300. This gives I_start and I_end of 540 and 300 A, or 270
        /// and 150 A.
        /// </summary>
        private int GetWorkpointBySNumber(string sNumber)
        {
            if (sNumber.Contains("S26037") || sNumber.Contains("S25845"))
            {
                return 600;
            }
            else
            {
                return 300;
            }
        }

        /// <summary>
        /// Returns 5.2 + 1 / (0.0012 * (amps - 35)). For example, 435 A gives 5.2 + 1/0.48, about
        /// 7.28. At exactly 35 A, double division gives infinity rather than throwing.
        /// </summary>
        private double FitFunction(double amps)
        {
            double target = 5.2;
            double funcSlope = 0.0012;
            double startingAmps = -35;

            return target + (1 / (funcSlope * (amps + startingAmps)));
        }

        /// <summary>
        /// Average V/I over the resistance window, floored at 0.0003. ProcessData sets it before
        /// searching for the inductance points, so a later failure leaves a new Resistance beside
        /// the previous Inductance.
        /// </summary>
        public double Resistance
        {
            get;
            set;
        }

        /// <summary>
        /// Whole-pulse inductance from ProcessData's energy balance, stored unscaled; the log
        /// writes it times 1E6, while the per-window values in the result are already scaled.
        /// </summary>
        public double Inductance
        {
            get;
            set;
        }

        /// <summary>
        /// Passing -1 for objWS, objWC or masterENObj means search for that object, or for the
        /// master, skip the SaaS step. A null logFileName means a timestamped default path.
        /// </summary>
        public double[,] DoTest(GARSAREX_Connection cnx)
        {
            return this.DoTest(cnx, -1, -1, -1, null);
        }

        public double[,] DoTest(GARSAREX_Connection cnx, string logFileName)
        {
            return this.DoTest(cnx,-1, -1, -1, logFileName);
        }

        public double[,] DoTest(GARSAREX_Connection cnx, int objWS, int objWC, string logFileName)
        {
            return this.DoTest(cnx, objWS, objWC, -1, logFileName);
        }

        /// <summary>
        /// Runs the whole test and returns one row per window. Once the machine's weld mode,
        /// auto-sense and voltage-matrix values are read, finally blocks put them back. Once
        /// channels are known, the acquisition call with false runs on every exit. Missing objects,
        /// mode file, channels or trace data end in an ApplicationException to the caller.
        /// </summary>
        public double[,] DoTest(GARSAREX_Connection cnx, int objWS, int objWC, int masterENObj, string logFileName)
        {
            //step 1 locate ds and wc objects
            //---------------------
            //discover ethernet, weld controller and weld sequencer objects
            int objEN = -1;
            // Earlier objects in the list win: a supplied objWS or objWC is kept, and later
            // objects of the same class are ignored.
            int[] objects = cnx.SearchObjects();
            for (int i = 0; i < objects.Length; i++)
            {
                //we are holding onto the first object of each type, we could get multiple results
                //but we should have already exhausted address space before searching anyway
                ObjectClass classID = (ObjectClass)cnx.ReadShortAttribute(objects[i], GARSAREX.ArcLink.Attributes.General.ClassID);
                if (classID == GARSAREX.ArcLink.ObjectClass.WeldSeq)
                {
                    if (objWS == -1)
                    {
                        objWS = objects[i];
                    }
                }
                else if (classID == GARSAREX.ArcLink.ObjectClass.WeldCont)
                {
                    if (objWC == -1)
                    {
                        objWC = objects[i];
                    }
                }
                else if (classID == GARSAREX.ArcLink.ObjectClass.Ethernet)
                {
                    // An Ethernet object is taken only when its silicon serial number matches the
                    // weld controller's, tying it to the same machine. A controller listed later is
                    // looked up here, and taken as the first one found.
                    int wcIndex = objWC == -1 ? Array.FindIndex(objects, i + 1, o => (ObjectClass)cnx.ReadShortAttribute(o, GARSAREX.ArcLink.Attributes.General.ClassID) == GARSAREX.ArcLink.ObjectClass.WeldCont) : -1;
                    if (wcIndex != -1)
                    {
                        objWC = objects[wcIndex];
                    }
                    if (objWC != -1 && cnx.ReadShortAttribute(objWC, Attributes.General.SiliconSerialNum) == cnx.ReadShortAttribute(objects[i], Attributes.General.SiliconSerialNum))
                    {
                        if (objEN == -1)
                        {
                            objEN = objects[i];
                        }
                    }
                }
            }
            if (objWS == -1)
            {
                throw new System.ApplicationException(InductanceTest.ApplicationExceptions.WSNotFound);
            }
            if (objWC == -1)
            {
                throw new System.ApplicationException(InductanceTest.ApplicationExceptions.WCNotFound);
            }
            //---------------------
            string sNum = cnx.ReadStringAttribute(objWS, GARSAREX.ArcLink.Attributes.General.SoftwareVersion);

            //step 3: determine if HSDAQ is supported.
            //Then discover available trace channels
            //---------------------
            bool isEthernetBased = cnx.HasWeldDevVersionSupport(objWC);
            // A value of -1 means no test mode was found; a failed search that raises ArcLinkError
            // is treated like an empty result.
            short modeNum = -1;
            try
            {
                //check if there is a mode already loaded
                List<ushort> modes = cnx.SearchWeldModes(objWC, ModeDescriptor.InductanceTest, ModeDescriptor.InductanceTest);
                if (modes != null && modes.Count > 0)
                {
                    modeNum = (short)modes[0];
                }
            }
            catch (ArcLinkError) { }
            // When no mode exists, controllers without weld device version support are sent
            // CableTest.pwf from the executable's folder as mode 0. Controllers with that support
            // must already hold the mode, or the test fails.
            if (modeNum == -1)
            {
                if (!isEthernetBased)
                {
                    //Load Inductance Test weld mode
                    string path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                    if (!File.Exists(Path.Combine(path, "CableTest.pwf")))
                        throw new System.ApplicationException(InductanceTest.ApplicationExceptions.WeldModeFileNoFound);
                    cnx.SendMode0(objWS, objWC, Path.Combine(path, "CableTest.pwf"));
                    modeNum = 0;
                }
                else
                {
                    throw new System.ApplicationException(InductanceTest.ApplicationExceptions.WeldModeNotFound);
                }
            }

            InductanceTestParameters param = new InductanceTestParameters();
            // Seconds per sample, replaced by the acquisition setup below; ProcessData uses it for
            // di, the energy sums and the 0.5 ms window.
            double timePerPoint = 1;
            try
            {
                // Parses the controller's parameter block as 16-bit words from offset 2, each
                // passed through Functions.conv_endian. Currents are divided by 20.48, so a word
                // of 6144 gives 300 A, and table voltages by 102.4, so 128 gives 1.25 V. The
                // R_check percentages and the point count are taken unscaled.
                byte[] paramBuf = cnx.Action(objWC, Actions.WeldController.GetInductanceTestParams);
                int index = 2;

                param.pulse_level = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index)); index += 2;
                param.pulse_level /= 20.48;
                param.pulse_duration = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index)); index += 2;
                param.pulse_off_duration = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index)); index += 2;
                param.I_start = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index)); index += 2;
                param.I_start /= 20.48;
                param.I_end = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index)); index += 2;
                param.I_end /= 20.48;
                param.R_check_start_point = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index)); index += 2;
                param.R_check_end_point = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index)); index += 2;
                // The tables sit at fixed offsets whatever the count: amperage from byte 18 and
                // voltage from byte 38. A count above the 16 slots allocated by the constructor
                // throws here and lands in the catch.
                param.number_of_points = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index)); index = 18;
                for (int i = 0; i < param.number_of_points; i++)
                {
                    param.amperage[i] = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index));
                    index += 2;
                    param.amperage[i] /= 20.48;
                }
                index = 38;
                for (int i = 0; i < param.number_of_points; i++)
                {
                    param.voltage[i] = Functions.conv_endian(BitConverter.ToUInt16(paramBuf, index));
                    index += 2;
                    param.voltage[i] /= 102.4;
                }
            }
            catch
            {
                // Any failure above, from the Action call or the parsing, lands here. Pulse level,
                // limits and table are reset from the software version, while fields parsed before
                // the failure, such as the R_check percentages, keep their parsed values.
                param.pulse_level = GetWorkpointBySNumber(sNum);
                param.I_start = param.pulse_level * 0.9;
                param.I_end = param.pulse_level * 0.5;
                voltageDrop vd = GetVoltageDropBySNumber(sNum);

                param.number_of_points = vd.amperage.Length;
                // The arrays are assigned by reference, so param shares them with the instance's
                // voltageDrop object.
                param.amperage = vd.amperage;
                param.voltage = vd.vdrop;
            }

            WeldDaq daq = new WeldDaq();
            List<WeldDaqChannel> channels = null;
            List<WeldDaqChannel> recChannels = new List<WeldDaqChannel>();
            // General acquisition on the sequencer is preferred. The Ethernet object is asked only
            // when that is unsupported and a matching Ethernet object was found. channels stays
            // null when neither works, which selects the trace-memory path.
            bool daqSupported = WeldDaq.GeneralWeldDaqIsSupported(cnx, objWS);
            bool ethernetDaqSupported = false;
            if (!daqSupported && objEN != -1)
            {
                ethernetDaqSupported = WeldDaq.EthernetWeldDaqIsSupported(cnx, objEN);
            }

            if (daqSupported)
            {
                channels = WeldDaq.GetWeldDaqChannels(cnx, objWS);
            }
            else if (ethernetDaqSupported)
            {
                channels = WeldDaq.GetWeldDaqChannels(cnx, objEN);
            }

            // Controllers with weld device version support have no trace-memory path here, so they
            // need acquisition channels.
            if (isEthernetBased && (channels == null))
            {
                throw new System.ApplicationException(InductanceTest.ApplicationExceptions.WeldDAQNotSupported);
            }

            try
            {
                if (channels != null)
                {
                    //Setup trace parameters
                    daq.StartWeldDaq(cnx, ethernetDaqSupported ? objEN : objWS, false);
                    // Channels are added in a fixed order of voltage, current and state, which
                    // become rows 0, 1 and 2 of the buffer read later. Changing this order breaks
                    // that read.
                    WeldDaqChannel tempChannel = channels.Find((WeldDaqChannel c) => { return (c.name == "Raw Voltage"); });
                    if (tempChannel != null)
                    {
                        recChannels.Add(tempChannel);
                    }
                    else
                    {
                        throw new System.ApplicationException(InductanceTest.ApplicationExceptions.RawVoltageChannelNotFound);
                    }
                    tempChannel = channels.Find((WeldDaqChannel c) => { return (c.name == "Raw Current"); });
                    if (tempChannel != null)
                    {
                        recChannels.Add(tempChannel);
                    }
                    else
                    {
                        throw new System.ApplicationException(InductanceTest.ApplicationExceptions.RawCurrentChannelNotFound);
                    }
                    tempChannel = channels.Find((WeldDaqChannel c) => { return (c.name == "Weld Mode State"); });
                    if (tempChannel != null)
                    {
                        recChannels.Add(tempChannel);
                    }
                    else
                    {
                        throw new System.ApplicationException(InductanceTest.ApplicationExceptions.WeldModeStateChannelNotFound);
                    }
                    // All channels use the first channel's frequency, which also sets
                    // timePerPoint; for example, 10000 Hz gives 0.0001 s per sample.
                    daq.SetWeldDaqChannels(cnx, ethernetDaqSupported ? objEN : objWS, recChannels, recChannels[0].frequency, true, false);
                    //record data
                    daq.StartWeldDaq(cnx, ethernetDaqSupported ? objEN : objWS, true);
                    timePerPoint = 1.0 / recChannels[0].frequency;
                }
                else
                {
                    // Trace-memory path: fixed values go to three trace configuration attributes,
                    // with TraceConfig2 written as 0, so that reading it back as 0 after the pulse
                    // means no trace.
                    cnx.WriteShortAttribute(objWC, GARSAREX.ArcLink.Attributes.WeldController.TraceConfig1, 1);
                    cnx.WriteShortAttribute(objWC, GARSAREX.ArcLink.Attributes.WeldController.TraceConfig2, 0);
                    cnx.WriteShortAttribute(objWC, GARSAREX.ArcLink.Attributes.WeldController.TraceConfig6, 3000);
                    timePerPoint = 0.0001;// 100 us per sample.
                }

                //Setup machine
                ushort origMode = 0;
                // The original mode, auto-sense and voltage-matrix values are read before the try
                // so that the finally below can restore them. If one of these reads fails, nothing
                // has been changed yet.
                origMode = cnx.ReadShortAttribute(objWC, Attributes.WeldController.WeldMode);

                bool autoSenseValue = cnx.ReadBooleanAttribute(objWC, Attributes.WeldController.AutoSenseLeadEnable);
                byte voltMatrixValue = cnx.ReadByteAttribute(objWC, Attributes.WeldController.VoltageMatrixManualSel);
                bool autoWeldExpertSystem = false;
                // SaaSEnabled is read only when a master object is given. A read failure leaves
                // autoWeldExpertSystem false, so the flag is then neither cleared nor restored.
                if (masterENObj >= 0)
                {
                    try
                    {
                        autoWeldExpertSystem = cnx.ReadBooleanAttribute(masterENObj, Attributes.SaaS.SaaSEnabled);
                    }
                    catch (ArcLinkError) { }
                }
                try
                {
                    //Set up inductance mode
                    cnx.WriteShortAttribute(objWC, Attributes.WeldController.WeldMode, (ushort)modeNum);
                    // The workpoint is sent as the text of pulse_level, for example 300 becomes
                    // "300".
                    cnx.WriteAttribute(objWC, Attributes.WeldController.Workpoint, param.pulse_level.ToString());
                    cnx.WriteBooleanAttribute(objWC, Attributes.WeldController.AutoSenseLeadEnable, false);
                    cnx.WriteByteAttribute(objWC, Attributes.WeldController.VoltageMatrixManualSel, 0);
                    //Initiate weld
                    try
                    {
                        // SaaS is off only around the pulse and is turned back on in the inner
                        // finally, before the outer finally restores the controller settings.
                        if (autoWeldExpertSystem)
                        {
                            cnx.WriteBooleanAttribute(masterENObj, Attributes.SaaS.SaaSEnabled, false);
                        }
                        // The output is on for 1000 ms to fire the test, and the calling thread
                        // blocks for that second.
                        cnx.WriteBooleanAttribute(objWC, Attributes.WeldController.OutputCommand, true);
                        Thread.Sleep(1000);
                        cnx.WriteBooleanAttribute(objWC, Attributes.WeldController.OutputCommand, false);
                    }
                    finally
                    {
                        if (autoWeldExpertSystem)
                        {
                            cnx.WriteBooleanAttribute(masterENObj, Attributes.SaaS.SaaSEnabled, true);
                        }
                    }
                }
                finally
                {
                    cnx.WriteBooleanAttribute(objWC, Attributes.WeldController.AutoSenseLeadEnable, autoSenseValue);
                    cnx.WriteByteAttribute(objWC, Attributes.WeldController.VoltageMatrixManualSel, voltMatrixValue);
                    cnx.WriteShortAttribute(objWC, Attributes.WeldController.WeldMode, origMode);
                }
            }
            finally
            {
                if (channels != null)
                {
                    // Makes the false call on the same object used above, even when setup or the
                    // pulse threw.
                    daq.StartWeldDaq(cnx, ethernetDaqSupported ? objEN : objWS, false);
                }
            }

            InductanceTestDataPoint[] dataPoints = null;
            if (channels != null)
            {
                //retrieve weld data
                double[,] internalDaqBuf = WeldDaq.ReadInternalDaqBuffer(cnx, ethernetDaqSupported ? objEN : objWS);
                if (internalDaqBuf == null)
                {
                    throw new System.ApplicationException(InductanceTest.ApplicationExceptions.NoTraceData);
                }
                int numPoints = internalDaqBuf.Length / recChannels.Count;
                dataPoints = new InductanceTestDataPoint[numPoints];
                for (int i = 0; i < numPoints; i++)
                {
                    dataPoints[i] = new InductanceTestDataPoint();
                    // Object 0's software version is read again for every sample. If it contains
                    // S33329, the code that selects voltageDropPipeFab, 0.7 V is subtracted from
                    // each voltage.
                    if (cnx.ReadStringAttribute(0, GARSAREX.ArcLink.Attributes.General.SoftwareVersion).Contains("S33329"))
                    {
                        dataPoints[i].v = internalDaqBuf[0, i] - 0.7;
                    }
                    else
                    {
                        dataPoints[i].v = internalDaqBuf[0, i];
                    }
                    dataPoints[i].i = internalDaqBuf[1, i];
                    dataPoints[i].state = (byte)internalDaqBuf[2, i];
                    //this was causing a single element to have a significantly larger di value and a large difference when graphing.
                    if (i == 0)
                    {
                        // The first sample has no predecessor, so its di is 0; later samples use
                        // the backward difference, so 300 to 298 A over 0.0001 s gives -20000 A/s.
                        dataPoints[i].di = 0;
                    }
                    else
                    {
                        dataPoints[i].di = (dataPoints[i].i - dataPoints[i - 1].i) / timePerPoint;
                    }
                }

            }
            else
            {
                // Trace memory is read 32 records per page, and readsize is the byte length of one
                // page.
                int recordsPerPage = 32;
                uint readsize = (uint)(recordsPerPage * WeldTrace.WeldTraceRecord.byteCount);
                WeldTrace.WeldTraceRecord record;
                int recordIndex = 0;

                //Read the weld trace data from the weld controller
                uint start_address = cnx.ReadLongAttribute(objWC, Attributes.WeldController.TraceStartAddr);
                uint trace_size = cnx.ReadLongAttribute(objWC, Attributes.WeldController.TraceSize);
                // TraceConfig2 was written as 0 before the pulse, so a value still at 0 means
                // nothing was captured.
                if (cnx.ReadShortAttribute(objWC, Attributes.WeldController.TraceConfig2) == 0)
                {
                    throw new System.ApplicationException(InductanceTest.ApplicationExceptions.NoTraceData);
                }

                // One fewer than the whole records that fit in trace_size; for example, 1000 bytes
                // of 20-byte records would give 49.
                int nRecords = (int)((long)trace_size / WeldTrace.WeldTraceRecord.byteCount) - 1;

                dataPoints = new InductanceTestDataPoint[nRecords];

                //read in one page at a time to avoid timeout issues.
                for (uint current_address = start_address; current_address <= start_address + trace_size; current_address += readsize)
                {
                    // Pages are read by address up to start_address + trace_size. The break below
                    // exits only this page's loop, so later pages up to that bound are still read
                    // but not stored.
                    byte[] recBuffer = cnx.ReadMemory(objWC, current_address, readsize);
                    for (int k = 0; k < recordsPerPage; k++)
                    {
                        if (recordIndex >= nRecords)
                        {
                            break;
                        }
                        record = new WeldTrace.WeldTraceRecord(recBuffer, k * WeldTrace.WeldTraceRecord.byteCount);
                        dataPoints[recordIndex] = new InductanceTestDataPoint();
                        if (cnx.ReadStringAttribute(0, GARSAREX.ArcLink.Attributes.General.SoftwareVersion).Contains("S33329"))
                        {
                            dataPoints[recordIndex].v = record.volts - 0.7;
                        }
                        else
                        {
                            dataPoints[recordIndex].v = record.volts;
                        }
                        dataPoints[recordIndex].i = record.amps;
                        dataPoints[recordIndex].state = (byte)record.state;
                        //this was causing a single element to have a significantly larger di value and a large difference when graphing.
                        if (recordIndex == 0)
                        {
                            dataPoints[recordIndex].di = 0;
                        }
                        else
                        {
                            dataPoints[recordIndex].di = (dataPoints[recordIndex].i - dataPoints[recordIndex - 1].i) / timePerPoint;
                        }
                        recordIndex++;
                    }
                }

            }

            // ProcessData throws on a trace it can't analyse, which skips both the log and the
            // return.
            List<InductanceTestResultPoint> resultPoints = ProcessData(dataPoints, param, timePerPoint);

            if (logFileName == null)
            {
                // The default log is written in the root of C:, named with the month, day, year
                // and time of the run.
                logFileName = "C:\\InductanceTest_" + DateTime.Now.ToString("MM-dd-yy_HH-mm-ss") + ".txt";
            }
            // Any failure to write the log is swallowed, so the results are still returned.
            try
            {
                using (FileStream aFile = new FileStream(logFileName, FileMode.Create))
                {
                    // The writer is flushed but not disposed; Flush moves its buffered text into
                    // aFile before the using block closes the stream.
                    StreamWriter writer = new StreamWriter(aFile);
                    // Resistance is logged times 1000 and Inductance times 1E6, while the rows
                    // below already hold scaled window values.
                    writer.WriteLine("Overall resistance: " + (Resistance * 1000).ToString());
                    writer.WriteLine("Overall inductance: " + (Inductance * 1E6).ToString());
                    writer.WriteLine("Amperage\tInductance");
                    for (int i = 0; i < resultPoints.Count; i++)
                    {
                        writer.WriteLine(resultPoints[i].i.ToString() + "\t" + resultPoints[i].h.ToString());
                    }
                    writer.Flush();
                }
            }
            catch (Exception) { }

            // Column 0 is the current at the start of each window and column 1 is its inductance
            // times 1E6.
            double[,] finalarray = new double[resultPoints.Count, 2];
            for (int i = 0; i < resultPoints.Count; i++)
            {
                finalarray[i, 0] = resultPoints[i].i;
                finalarray[i, 1] = resultPoints[i].h;
            }

            return finalarray;
        }

        /// <summary>
        /// Chooses a segment of the table by current. At a shared breakpoint such as 100, both
        /// neighbouring ifs match and the later one sets vDrop. Outside 1 to 1000 the result stays
        /// 0.
        /// </summary>
        private double CalculateSSTVoltageDrop(double current)
        {
            double vDrop = 0;
            double[] xAxis = { 1, 50, 100, 200, 300, 1000 };
            double[] sstDrop = { 0.720, 0.790, 0.840, 0.950, 0.970, 1.100 };

            if (1 <= current && current <= 50)
            {
                vDrop = CalculateRatio(current, sstDrop[0], sstDrop[1]);
            }
            if (50 <= current && current <= 100)
            {
                vDrop = CalculateRatio(current, sstDrop[1], sstDrop[2]);
            }
            if (100 <= current && current <= 200)
            {
                vDrop = CalculateRatio(current, sstDrop[2], sstDrop[3]);
            }
            if (200 <= current && current <= 300)
            {
                vDrop = CalculateRatio(current, sstDrop[3], sstDrop[4]);
            }
            if (300 <= current && current <= 1000)
            {
                vDrop = CalculateRatio(current, sstDrop[4], sstDrop[5]);
            }
            return vDrop;
        }

        private double CalculateRatio(double current, double lowLimit, double higLimit)
        {
            return 0;
        }

        /// <summary>
        /// Finds the test pulse by its weld state changes. Resistance comes from the span between
        /// the start of state 2 and the start of state 3, and inductance from the fall in current
        /// during state 3. A window then slides along that fall to build the rows. Resistance and
        /// Inductance are set along the way, and any step that finds nothing throws
        /// ApplicationException.
        /// </summary>
        private List<InductanceTestResultPoint> ProcessData(InductanceTestDataPoint[] points, InductanceTestParameters parameters, double timePerPoint)
        {
            if (points.Length < 1)
            {
                throw new System.ApplicationException(InductanceTest.ApplicationExceptions.TooFewPoints);
            }
            int startIndex = 0;
            int endIndex = 0;

            int state = 0;

            //search for start of test
            for (int i = 0; i < points.Length - 1; i++)
            {
                int current_state = points[i].state;
                // Start is the first sample entering state 2 that is followed by another state 2
                // sample, so a one-sample blip is skipped; state holds the previous sample's
                // state.
                if ((state != 2) && ((current_state == 2) && (points[i + 1].state == 2)))
                {
                    startIndex = i;
                    break;
                }
                state = current_state;
            }

            // Index 0 counts as not found, so a trace already in state 2 at its first sample is
            // rejected as well.
            if (startIndex == 0)
            {
                throw new System.ApplicationException(InductanceTest.ApplicationExceptions.StartingRecordNotFound);
            }

            //Find if State 3 is the last state before the machine turns off. If not, we need to estimate the last state.
            for (int i = startIndex; i < points.Length; i++)
            {
                int current_state = points[i].state;
                // state still holds the state before startIndex. endIndex becomes the last sample
                // of the first state-3 run, or the last sample of the trace when state 3 never
                // ends.
                if ((state == 3) && (current_state != 3))
                {
                    endIndex = i - 1;
                    break;
                }
                state = current_state;
            }

            if (endIndex == 0)
            {
                endIndex = points.Length - 1;
            }

            state = 0;

            int startState3Index = 0;
            for (int i = startIndex; i < endIndex; i++)
            {
                // The first entry into state 3 before endIndex ends the resistance span and starts
                // the current fall.
                if ((state != 3) && (points[i].state == 3))
                {
                    startState3Index = i;
                    break;
                }
                state = points[i].state;
            }
            if (startState3Index == 0)
            {
                throw new System.ApplicationException(InductanceTest.ApplicationExceptions.State2To3TransitonNotFound);
            }

            double resistance = 0; // Calculate resistance here
            int fixedPoint = startState3Index;
            //
            //modify resistance calcuation to be points set in workpoint definition
            //(percentages of the pulse, from the start of state 2 to the start of state 3)
            int R_check_start = startIndex + (int)((double)(fixedPoint - startIndex) * (parameters.R_check_start_point / 100.0));
            int R_check_end = startIndex + (int)((double)(fixedPoint - startIndex) * (parameters.R_check_end_point / 100.0));
            for (int i = R_check_start; i <= R_check_end; i++)
            {
                // A zero-current sample is divided by 1e-7 instead, so it adds v times ten million
                // to the sum.
                if (points[i].i != 0)
                {
                    resistance += points[i].v / points[i].i;
                }
                else
                {
                    resistance += points[i].v / 0.0000001;
                }
            }
            resistance /= (R_check_end - R_check_start + 1);

            //check that resistence is greater than wire minimum
            if (resistance < 0.0003)
                resistance = 0.0003;

            Resistance = resistance;

            double I_start = parameters.I_start;
            double I_end = parameters.I_end;

            // The current search starts just after the entry into state 3. startIndex moves to the
            // first sample at or below I_start, or stays at startState3Index + 1 when none is
            // found before endIndex.
            startIndex = startState3Index + 1;

            for (int i = startIndex; i < endIndex; i++)
            {
                if (points[i].i <= I_start)
                {
                    startIndex = i;
                    break;
                }
            }
            int stopIndex = 0;
            // stopIndex is the first sample from startIndex with current below I_end, and 0 means
            // not found; with the default parameters this is the fall from 270 A past 150 A.
            for (int i = startIndex; i < endIndex; i++)
            {
                if (points[i].i < I_end)
                {
                    stopIndex = i;
                    break;
                }
            }
            if (stopIndex == 0)
            {
                throw new System.ApplicationException(InductanceTest.ApplicationExceptions.StoppingPointNotFound);
            }

            // Equal currents at both ends would make the divisor of the energy balance zero.
            if (points[stopIndex].i - points[startIndex].i == 0)
            {
                throw new System.ApplicationException(InductanceTest.ApplicationExceptions.InsufficientData);
            }

            double time = 0;
            double volt = 0;
            for (int i = startIndex + 1; i <= stopIndex; i++)
            {
                double average_i = (points[i].i + points[i - 1].i) / 2; // amps
                time += (average_i * average_i) * resistance * timePerPoint;
                volt += VoltageDropLerp(parameters, average_i) * average_i * timePerPoint;
            }
            // For example, 270 to 150 A gives 72900 - 22500 = 50400, and 0.504 J of losses gives 2
            // * 0.504 / 50400 = 2e-5.
            double denom = points[startIndex].i * points[startIndex].i - points[stopIndex].i * points[stopIndex].i;
            double inductance = 2.0 * (time + volt) / denom;  // watt-seconds/amps*amps = watt-seconds/(coulombs/second)*amps = joule-seconds/(coulombs*volts) = seconds*ohms/volts 
                                                              // = seconds/(%Volts_Across_Inductor); = L/R
            Inductance = inductance;

            List<InductanceTestResultPoint> resultPoints = new List<InductanceTestResultPoint>();

            int resultPointsIndex = startIndex;
            // The window covers 0.5 ms of samples, truncated, which is about five samples at
            // 0.0001 s each. Each window starts at resultPointsIndex and sums increment - 1
            // intervals.
            int increment = (int)(0.0005 / timePerPoint);
            double disp = 0;
            double minDis = 1000;
            double maxDis = 0;
            do
            {
                time = 0;
                volt = 0;
                // Stops before a window would run past the trace; windows are not limited to
                // stopIndex or endIndex.
                if (resultPointsIndex + increment >= points.Length)
                    break;
                for (int i = resultPointsIndex + 1; i < resultPointsIndex + increment; i++)
                {
                    double average_i = (points[i].i + points[i - 1].i) / 2; // amps
                    time += (average_i * average_i) * resistance * timePerPoint;
                    volt += VoltageDropLerp(parameters, average_i) * average_i * timePerPoint;
                }

                denom = points[resultPointsIndex].i * points[resultPointsIndex].i - points[resultPointsIndex + increment - 1].i * points[resultPointsIndex + increment - 1].i;
                double windowInductance = 2.0 * (time + volt) / denom;
                windowInductance = windowInductance * 1E6;
                // disp is the current drop across this window. The loop slides one sample at a
                // time and ends after a window that drops 5 A or less, so the rows cover the steep
                // part of the fall.
                disp = points[resultPointsIndex].i - points[resultPointsIndex + increment - 1].i;
                if (points[resultPointsIndex].i > maxDis)
                {
                    maxDis = points[resultPointsIndex].i;
                }
                if (points[resultPointsIndex + increment - 1].i < minDis)
                {
                    minDis = points[resultPointsIndex + increment - 1].i;
                }
                // Each row pairs the window's starting current with its scaled inductance; if the
                // first window already runs past the trace, the list is returned empty.
                resultPoints.Add(new InductanceTestResultPoint(points[resultPointsIndex].i, windowInductance));
                resultPointsIndex++;
            } while (disp > 5);

            return resultPoints;
        }
    }
}
