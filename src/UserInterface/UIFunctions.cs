/*
 * Builds and decodes the byte payloads that user-interface actions exchange over a
 * GARSAREX_Connection: display text, memory names and parameter lists. Memory names take one of
 * two paths: a per-memory action, or, when that raises ArcLinkError, the bulk name block, which is
 * located from the attribute 30793 high limit and the head number. Names pass through AsciiToMSP4
 * before sending and MSP4ToAscii after receiving, which swap fifteen accented and symbol
 * characters for control codes. The enum-parameter and manual-enable methods return fixed tables
 * built locally, without calling the connection.
 */
using GARSAREX.ArcLink;
using System;
using System.Collections.Generic;

namespace GARSAREX.UserInterface
{
    public static class UIFunctions
    {
        /// <summary>
        /// Width of one name slot in the bulk block from ReadMemoryNames; the single-name reply
        /// instead carries 16 name bytes after its status byte.
        /// </summary>
        private const int memNameLength = 17;

        /// <summary>
        /// Pairs an object class with an alid and a ParamEnumType for one parameter number; in the
        /// table below alid is -1 in every entry except parameter 58, which uses 522.
        /// </summary>
        public struct ParamEnum
        {
            public ObjectClass obcl { get; set; }
            public object alid { get; set; }
            public ParamEnumType etype { get; set; }
        }

        public enum ParamEnumType : byte
        {
            AssociatedAttribute = 0,
            ListOfNumbers,
            SpecialNumberAndValue,
            AssociatedParameter,
        }

        /// <summary>
        /// Packs three ASCII fields and a lock flag into a fixed 36-byte frame: left text at offset
        /// 0, right text at 9, long text at 18 and the lock byte at 35. A null field leaves its
        /// area zeroed, and since ASCII gives one byte per character, the string length is also the
        /// byte count copied.
        /// </summary>
        public static void SetDisplayMessage(GARSAREX_Connection cnx, int obj, string shortLeftStr, string shortRightStr, string longStr, bool lockDisplay)
        {
            byte[] senddat = new byte[36];
            Array.Clear(senddat, 0, 36);
            if (shortLeftStr != null) Array.Copy(System.Text.Encoding.ASCII.GetBytes(shortLeftStr), 0, senddat, 0, shortLeftStr.Length);
            if (shortRightStr != null) Array.Copy(System.Text.Encoding.ASCII.GetBytes(shortRightStr), 0, senddat, 9, shortRightStr.Length);
            if (longStr != null) Array.Copy(System.Text.Encoding.ASCII.GetBytes(longStr), 0, senddat, 18, longStr.Length);
            senddat[35] = (byte)(lockDisplay ? 1 : 0);

            cnx.Action(obj, Actions.UserInterface.SetDisplayText, senddat);
        }

        public static string ReadMemoryName(GARSAREX_Connection cnx, int obj, int head, int memory)
        {
            string name = "";
            try
            {
                // The request is [1, head, memory]; the reply must start with 1, after which bytes
                // 1 to 16 hold the name, cut at the first NUL.
                byte[] dat = new byte[3];
                dat[0] = 1;
                dat[1] = (byte)head;
                dat[2] = (byte)memory;
                byte[] ret = cnx.Action(obj, Actions.UserInterface.ReadMemoryName, dat);
                if (ret[0] != 1) throw new ServerException(ServerError.DataFormatInvalid);
                name = System.Text.Encoding.ASCII.GetString(ret, 1, 16);
                int pos = name.IndexOf('\0');
                if (pos >= 0) name = name.Substring(0, pos);
                return MSP4ToAscii(name);
            }
            catch (ArcLinkError) { }

            // When the single-name action raises ArcLinkError, the whole name block is fetched and
            // the requested slot is taken from it, so memory must be below the high limit read
            // there.
            return ReadMemoryNames(cnx, obj, head)[memory];
        }

        public static string[] ReadMemoryNames(GARSAREX_Connection cnx, int obj, int head)
        {
            byte[] dat = new byte[1];
            dat[0] = 1;
            byte[] ret = cnx.Action(obj, Actions.UserInterface.ReadMemoryNames, dat);
            // The high limit of attribute 30793 is the number of memories per head; it sizes the
            // result array and sets the stride between heads.
            int maxMemory = cnx.ReadByteAttribute(obj, 30793, WeldSeqState.Idle, Property.HighLimit, false);
            // For example, with a limit of 10 and head 2 the names start at 10 * 2 * 17 + 1 = 341
            // and run 17 bytes each, up to offset 510.
            int pos = maxMemory * head * memNameLength + 1; // there's an off-by-one bug in the LTZ ("<=" instead of "<")
            string[] names = new string[maxMemory];
            // A block too short to reach this head yields an array of nulls rather than throwing.
            if (pos >= ret.Length) return names;
            for (int i = 0; i < maxMemory; i++)
            {
                string name = System.Text.Encoding.ASCII.GetString(ret, pos, memNameLength);
                int p = name.IndexOf('\0');
                if (p >= 0) name = name.Substring(0, p);
                names[i] = MSP4ToAscii(name);
                pos += memNameLength;
            }
            return names;
        }

        public static void WriteMemoryName(GARSAREX_Connection cnx, int obj, int head, int memory, string name)
        {
            byte[] dat;
            byte[] ret;
            try
            {
                // The request is [1, head, memory] followed by the converted name from offset 3;
                // AsciiToMSP4 maps one character to one, so name.Length is also the byte count.
                dat = new byte[20];
                Array.Clear(dat, 0, 20);
                dat[0] = 1;
                dat[1] = (byte)head;
                dat[2] = (byte)memory;
                Array.Copy(System.Text.Encoding.ASCII.GetBytes(AsciiToMSP4(name)), 0, dat, 3, name.Length);
                ret = cnx.Action(obj, Actions.UserInterface.WriteMemoryName, dat);
                if (ret[0] != 1) throw new ServerException(ServerError.DataFormatInvalid);
                return;
            }
            catch (ArcLinkError) { }

            // Fallback: read the whole block, overwrite only this memory's 17-byte slot at the
            // same offset ReadMemoryNames uses, and send the full buffer back, so every other name
            // goes back with the bytes it was read with.
            dat = new byte[1];
            dat[0] = 1;
            ret = cnx.Action(obj, Actions.UserInterface.ReadMemoryNames, dat);
            int pos = cnx.ReadByteAttribute(obj, 30793, WeldSeqState.Idle, Property.HighLimit, false) * head * memNameLength + 1; // there's an off-by-one bug in the LTZ ("<=" instead of "<")
            // Clearing the slot first keeps the tail of a longer previous name from trailing the
            // new one.
            Array.Clear(ret, pos + memory * memNameLength, memNameLength);
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(AsciiToMSP4(name)), 0, ret, pos + memory * memNameLength, name.Length);
            ret = cnx.Action(obj, Actions.UserInterface.WriteMemoryNames, ret);
        }

        public static List<byte> ReadParameterList(GARSAREX_Connection cnx, int obj)
        {
            byte[] lst = cnx.Action(obj, Actions.UserInterface.GetEEParams);
            List<byte> ret = new List<byte>();
            // Any other first byte raises ServerException; on a match only the bytes after it are
            // returned, so index 0 of the list is reply byte 1.
            if (lst[0] == 0x05) // 0x05 is the name of the action for getting the string in the lowerview
            {
                for (int i = 1; i < lst.Length; i++)
                {
                    ret.Add(lst[i]);
                }
            }
            else throw new ServerException(ServerError.DataFormatInvalid);
            return ret;
        }

        public static void WriteParameterList(GARSAREX_Connection cnx, int obj, List<byte> list)
        {
            // The list goes out as-is, with no leading byte like the 0x05 that ReadParameterList
            // strips.
            byte[] data = new byte[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                data[i] = list[i];
            }
            cnx.Action(obj, Actions.UserInterface.SetEEParams, data);
        }

        public static List<byte> ReadParameterWithLimitList(GARSAREX_Connection cnx, int obj)
        {
            // Same shape as ReadParameterList, but the reply must open with 0x02 before its bytes
            // are returned.
            byte[] lst = cnx.Action(obj, Actions.UserInterface.GetLimitParams);
            List<byte> ret = new List<byte>();
            if (lst[0] == 0x02) // 0x02 is the name of the action for getting the string in the Wirefeed parameters
            {
                for (int i = 1; i < lst.Length; i++)
                {
                    ret.Add(lst[i]);
                }
            }
            else throw new ServerException(ServerError.DataFormatInvalid);
            return ret;
        }

        public static void WriteParameterWithLimitList(GARSAREX_Connection cnx, int obj, List<byte> list)
        {
            // As in WriteParameterList, the bytes are sent without the 0x02 prefix that the read
            // strips.
            byte[] data = new byte[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                data[i] = list[i];
            }
            cnx.Action(obj, Actions.UserInterface.SetLimitParams, data);
        }

        public static string AsciiToMSP4(string input)
        {
            string result = "";
            char[] chars = input.ToCharArray();
            for (int i = 0; i < input.Length; i++)
            {
                if (chars[i] == 0xbf) { result += "\u0001"; continue; }
                if (chars[i] == 0xdf) { result += "\u0006"; continue; }
                if (chars[i] == 0xb5) { result += "\u000C"; continue; }
                if (chars[i] == 0xc5) { result += "\u0013"; continue; }
                if (chars[i] == 0xe5) { result += "\u0014"; continue; }
                if (chars[i] == 0xc4) { result += "\u0015"; continue; }
                if (chars[i] == 0xe4) { result += "\u0016"; continue; }
                if (chars[i] == 0xd6) { result += "\u0017"; continue; }
                if (chars[i] == 0xf6) { result += "\u0018"; continue; }
                if (chars[i] == 0xdc) { result += "\u0019"; continue; }
                if (chars[i] == 0xfc) { result += "\u001A"; continue; }
                if (chars[i] == 0xbb) { result += "\u001B"; continue; }
                if (chars[i] == 0xb2) { result += "\u001D"; continue; }
                if (chars[i] == 0xa3) { result += "\u001E"; continue; }
                if (chars[i] == 0xa5) { result += "\u001F"; continue; }

                result += chars[i].ToString();
            }
            return result;
        }

        /// <summary>
        /// Reverses AsciiToMSP4 for the same fifteen codes; other control characters, such as 28,
        /// pass through unchanged.
        /// </summary>
        public static string MSP4ToAscii(string input)
        {
            string result = "";
            char[] chars = input.ToCharArray();
            for (int i = 0; i < input.Length; i++)
            {
                int to = chars[i];

                if (to == 1) { result += "¿"; continue; }
                if (to == 6) { result += "ß"; continue; }
                if (to == 12) { result += "µ"; continue; }
                if (to == 19) { result += "Å"; continue; }
                if (to == 20) { result += "å"; continue; }
                if (to == 21) { result += "Ä"; continue; }
                if (to == 22) { result += "ä"; continue; }
                if (to == 23) { result += "Ö"; continue; }
                if (to == 24) { result += "ö"; continue; }
                if (to == 25) { result += "Ü"; continue; }
                if (to == 26) { result += "ü"; continue; }
                if (to == 27) { result += "»"; continue; }
                if (to == 29) { result += "²"; continue; }
                if (to == 30) { result += "£"; continue; }
                if (to == 31) { result += "¥"; continue; }
                result += chars[i].ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns the fixed parameter numbers 0, 57, 58 and 59, the same numbers that key
        /// ReadParameterWithEnumDictionary.
        /// </summary>
        public static List<byte> ReadParameterWithEnumList(GARSAREX_Connection cnx, int obj)
        {
            //require speical functionality, don't use
            List<byte> ret = new List<byte>();
            ret.Add((byte)0);
            ret.Add((byte)57);
            ret.Add((byte)58);
            ret.Add((byte)59);
            return ret;
        }

        /// <summary>
        /// Fixed table keyed by parameter number, built without reading from the connection.
        /// </summary>
        public static Dictionary<byte, ParamEnum> ReadParameterWithEnumDictionary(GARSAREX_Connection cnx, int obj)
        {
            Dictionary<byte, ParamEnum> ret = new Dictionary<byte, ParamEnum>();
            ParamEnum param0Enum = new ParamEnum()
            {
                obcl = ObjectClass.WeldCont,
                alid = -1,
                etype = ParamEnumType.SpecialNumberAndValue,
            };
            ret.Add((byte)0, param0Enum);
            ParamEnum param57Enum = new ParamEnum()
            {
                obcl = ObjectClass.NotValid,
                alid = -1,
                etype = ParamEnumType.ListOfNumbers,
            };
            ret.Add((byte)57, param57Enum);
            ParamEnum param58Enum = new ParamEnum()
            {
                obcl = ObjectClass.WeldSeq,
                alid = 522,
                etype = ParamEnumType.AssociatedAttribute,
            };
            ret.Add((byte)58, param58Enum);
            ParamEnum param59Enum = new ParamEnum()
            {
                obcl = ObjectClass.WeldSeq,
                alid = -1,
                etype = ParamEnumType.AssociatedParameter,
            };
            ret.Add((byte)59, param59Enum);
            return ret;
        }

        /// <summary>
        /// Builds a list in which the entry at each index labels that position: 0 to 4 are def, 5
        /// PreFlow, 6 run-in, 7 to 14 Start, 15 to 22 def, 23 to 30 Crater, 31 BurnBack, 32
        /// PostFlow and 33 to 58 def.
        /// </summary>
        public static List<AttributeEnumeration> ReadManualEnabledEnumList(GARSAREX_Connection cnx, int obj)
        {
            List<AttributeEnumeration> ret = new List<AttributeEnumeration>();

            // The 0xFF entry fills every position with no sequence state; a label missing from the
            // string tables comes back from the Localizer as an empty string.
            AttributeEnumeration def = new AttributeEnumeration(0xFF, Localizer.GetLocalizedUIString("WireSize_size_NA"));
            AttributeEnumeration PreFlow = new AttributeEnumeration(0, Localizer.GetLocalizedUIString("WeldSeqState_Preflow"));
            string _RunInStr;
            // A missing alias_RunIn key yields an empty string, so the literal Run-In is used
            // instead.
            if (Localizer.GetLocalizedUIString("alias_RunIn") != "")
            {
                _RunInStr = Localizer.GetLocalizedUIString("alias_RunIn");
            }
            else
            {
                _RunInStr = "Run-In";
            }
            AttributeEnumeration RunIn = new AttributeEnumeration(1, _RunInStr);
            AttributeEnumeration Start = new AttributeEnumeration(2, Localizer.GetLocalizedUIString("WeldSeqState_Start"));
            AttributeEnumeration Crater = new AttributeEnumeration(3, Localizer.GetLocalizedUIString("WeldSeqState_Crater"));
            AttributeEnumeration BurnBack = new AttributeEnumeration(4, Localizer.GetLocalizedUIString("WeldSeqState_Burnback"));
            AttributeEnumeration PostFlow = new AttributeEnumeration(5, Localizer.GetLocalizedUIString("WeldSeqState_Postflow"));

            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(PreFlow);
            ret.Add(RunIn);
            ret.Add(Start);
            ret.Add(Start);
            ret.Add(Start);
            ret.Add(Start);
            ret.Add(Start);
            ret.Add(Start);
            ret.Add(Start);
            ret.Add(Start);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(Crater);
            ret.Add(Crater);
            ret.Add(Crater);
            ret.Add(Crater);
            ret.Add(Crater);
            ret.Add(Crater);
            ret.Add(Crater);
            ret.Add(Crater);
            ret.Add(BurnBack);
            ret.Add(PostFlow);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            ret.Add(def);
            // Pads with def up to the list's capacity; after 59 adds, the default growth of
            // List<T> (4, then doubling) gives a capacity of 64, so five more entries are added
            // and the list ends with 64.
            for (int i = ret.Count; i < ret.Capacity; i++)
            {
                ret.Add(def);
            }
            return ret;
        }

        public static void WriteParameterWithEnumList(GARSAREX_Connection cnx, int obj, List<byte> list)
        {
            //unsuported functions
        }
    }
}
