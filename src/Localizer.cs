using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Collections.Generic;

namespace GARSAREX
{
    /// <summary>
    /// Culture tables are built once from the embedded XML resources. Each lookup method builds
    /// them on first use, when its default table is still null.
    /// </summary>
    public static class Localizer
    {
        public static string CultureName;
        /// <summary>
        /// This is set for any culture name other than exactly "en-US", so "en-GB" also counts as
        /// local.
        /// </summary>
        public static bool UseLocalCulture = false;
        private static Dictionary<string, string> LocalCultureStrings;
        private static Dictionary<string, string> DefaultCultureStrings;
        // Dictionary culture code -> dictonary string id (<id keys are unique)-> (i.e. eventDesc)list of localized strings
        private static Dictionary<string,Dictionary<string, string>> SupportedCultureStrings;

        private static Dictionary<string, string> LocalErrorCultureStrings;
        private static Dictionary<string, string> DefaultErrorCultureStrings;
        // Dictionary culture code -> dictonary string id (<id keys are unique)-> (i.e. event9033)list of localized strings
        private static Dictionary<string, Dictionary<string, string>> SupportedErrorCultureStrings;
        public static string[] SupportedCultures;

        /// <summary>
        /// Each resource is a Root element of strRow rows. A row carries the string id as its first
        /// attribute and has one child element per culture code, whose text is the translation. A
        /// repeated id within a culture makes Dictionary.Add throw, which aborts initialization.
        /// </summary>
        public static void InitializeCultureResources()
        {
            try
            {
                CultureName = Thread.CurrentThread.CurrentCulture.Name;
                if(CultureName != "en-US")
                {
                    UseLocalCulture = true;
                }
            } catch
            {
                // If reading the thread culture throws, this falls back to en-US and
                // UseLocalCulture stays false.
                CultureName = "en-US";
            }


            /*
             * GENERAL STRINGS FUNCTIONALITY
             *
             * Add supported file. Each file should have the following nomenclature GeneralStrings.XX-XX.xml where the
             * first XX is the ISO if the culture's language (lower case) and the second XX is the ISO of the culture's
             * counry (capital letters) IE the file for españiol for españioa would be GeneralStrings.es-ES.xml.
            * */
            // Read in the general strings and sort them by culture
            SupportedCultureStrings = new Dictionary<string, Dictionary<string, string>>();
            // The resource string is turned back into UTF-8 bytes so XmlDocument can load it as a
            // stream.
            using (MemoryStream s = new MemoryStream(Encoding.UTF8.GetBytes(Properties.Resources.GeneralStrings)))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(s);
                bool first = true;
                foreach (XmlNode node in doc.ChildNodes)
                {
                    // Only a top-level element named Root is read; any other top-level node is
                    // ignored.
                    if (node.Name == "Root")
                    {
                        // foreach str_id in xml
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            // on first pass through create all of the supported cultures
                            if (first)
                            {
                                // Kind of cheaty, rely on each unique ID being present for one of the supported cultures, and the first supported culture containing all of the ids
                                SupportedCultures = new String[child.ChildNodes.Count];
                                // The culture list and its order come from the children of the
                                // first row only. A later row holding a culture missing here
                                // throws KeyNotFoundException and stops initialization.
                                for(int i = 0; i < child.ChildNodes.Count; i++)
                                {
                                    SupportedCultures[i] = child.ChildNodes[i].Name;
                                    SupportedCultureStrings.Add(child.ChildNodes[i].Name, new Dictionary<string,string>());
                                }
                                first = false;
                            }
                            // foreach supportedCulture
                            for (int i = 0; i < child.ChildNodes.Count; i++)
                            {
                                Dictionary<string, string> StrDict = SupportedCultureStrings[child.ChildNodes[i].Name];
                                if (StrDict != null)
                                {
                                    // Add strid, culturestring to the dictionary
                                    StrDict.Add(child.Attributes[0].Value, child.ChildNodes[i].InnerText);
                                }
                            }
                        }
                    }
                } // end foreach str_id in xml
                // en-US must be one of the cultures, or this throws and no default table exists.
                DefaultCultureStrings = SupportedCultureStrings["en-US"];
                // to be safe and prevent a crash, always get the en-US dictionary even if it doesn't get overwritten
                try
                {
                    // Matching is by language prefix, and the first supported culture with that
                    // language wins. For example "de-AT" takes the "de-DE" table and "pt-PT" takes
                    // "pt-BR".
                    string lang = CultureName.Split('-')[0];
                    for (int i = 0; i < SupportedCultures.Length; i++)
                    {
                        if (SupportedCultures[i].Split('-')[0] == lang)
                        {
                            LocalCultureStrings = SupportedCultureStrings[SupportedCultures[i]];
                            break;
                        }
                    }
                } catch
                {
                    // This exact-name match runs only if the prefix search throws.
                    if (SupportedCultureStrings.ContainsKey(CultureName))
                    {
                        LocalCultureStrings = SupportedCultureStrings[CultureName];
                    }
                }
            }


            /*
             * Error Code FUNCTIONALITY
             *
             *  Add supported file. Each file should have the following nomenclature ErrorCodes.XX-XX.xml where the
             * first XX is the ISO if the culture's language (lower case) and the second XX is the ISO of the culture's
             * counry (capital letters) IE the file for españiol for españioa would be ErrorCodes.es-ES.xml.
             */
            // Read in the error code strings and sort them by culture
            SupportedErrorCultureStrings = new Dictionary<string, Dictionary<string, string>>();
            using (MemoryStream s = new MemoryStream(Encoding.UTF8.GetBytes(Properties.Resources.ErrorCodes)))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(s);

                bool first = true;
                Dictionary<string, string> StrDict = new Dictionary<string, string>();
                foreach (XmlNode node in doc.ChildNodes)
                {
                    if (node.Name == "Root")
                    {
                        // foreach event_code in XML
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            // on first pass through create all of the supported cultures
                            if (first)
                            {
                                // Unlike the general strings, a later row naming a culture not in
                                // the first row throws ApplicationException here. The message
                                // names the id and the culture.
                                for (int i = 0; i < child.ChildNodes.Count; i++)
                                {
                                    SupportedErrorCultureStrings.Add(child.ChildNodes[i].Name, new Dictionary<string, string>());
                                }
                                first = false;
                            }
                            // foreach supportedCulture
                            for (int i = 0; i < child.ChildNodes.Count; i++)
                            {
                                if (SupportedErrorCultureStrings.ContainsKey(child.ChildNodes[i].Name))
                                {
                                    StrDict = SupportedErrorCultureStrings[child.ChildNodes[i].Name];
                                    if (StrDict != null)
                                    {
                                        // Add strid, culturestring to the dictionary
                                        StrDict.Add(child.Attributes[0].Value, child.ChildNodes[i].InnerText);
                                    }
                                }
                                else
                                {
                                    throw new ApplicationException(string.Format("Error reading XML\n\n{0}", (child.Attributes[0].Value + ": " + child.ChildNodes[i].Name)));
                                }
                            }
                        }
                    }
                }
                // The error file must also contain en-US, or this throws.
                DefaultErrorCultureStrings = SupportedErrorCultureStrings["en-US"];
            }
            if (SupportedErrorCultureStrings.Count > 0)
            {
                try
                {
                    string lang = CultureName.Split('-')[0];
                    // This loop walks SupportedCultures from the general strings file. The error
                    // file therefore needs a table under each of those culture codes, or the
                    // lookup throws and the exact-name fallback below is tried.
                    for (int i = 0; i < SupportedCultures.Length; i++)
                    {
                        if (SupportedCultures[i].Split('-')[0] == lang)
                        {
                            LocalErrorCultureStrings = SupportedErrorCultureStrings[SupportedCultures[i]];
                            break;
                        }
                    }
                }
                catch
                {
                    if (SupportedErrorCultureStrings.ContainsKey(CultureName))
                    {
                        LocalErrorCultureStrings = SupportedErrorCultureStrings[CultureName];
                    }
                }
            }
        }

        /***********
         * Returns a string of the requested uiStrXML_ element for current local culture. If culture does not exist, returns EN-US version. Returns an empty string if referenced element doesn't exist.
         *  str is the string id, matches up what the LTZ.exe currently returns for lots of stuff (i.e. setup, function, prog_keys, parameters, errors)
         * ***********/
        public static string GetLocalizedUIString(string str)
        {
            // A missing id throws KeyNotFoundException, and the catch returns the en-US text. An
            // empty translation is not null, so it is returned as an empty string rather than
            // replaced.
            if(DefaultCultureStrings == null)
            {
                InitializeCultureResources();
            }

            string retStr = null;

            // atempt to get culture strings, return default if culture is broken
            try
            {
                // if the user is using non-default culture, get the non-default culture reference
                if (UseLocalCulture && LocalCultureStrings != null)
                {
                    retStr = LocalCultureStrings[str];
                }
                // for each key that didn't get filled in with a local version, fill it in with en-US
                if(retStr == null)
                {
                    retStr = DefaultCultureStrings[str];
                }
            } catch
            {
                try 
                {
                    retStr = DefaultCultureStrings[str];
                } catch
                {
                    // An id missing from en-US as well yields "", never null.
                    retStr = "";
                }
            }
            return retStr;
        }


        /***********
         * Returns a string of the requested uiStrXML_ element for given culture. If culture does not exist, returns EN-US version. Returns an empty string if referenced element doesn't exist.
         *  str is the string id, matches up what the LTZ.exe currently returns for lots of stuff (i.e. setup, function, prog_keys, parameters, errors)
         * ***********/
        public static string GetLocalizedUIString(string str, string culture)
        {
            if (DefaultCultureStrings == null)
            {
                InitializeCultureResources();
            }

            string retStr = null;

            // atempt to get culture strings, return default if culture is broken
            try
            {
                // if the user is using non-default culture, get the non-default culture reference
                Dictionary<string, string> localDict = SupportedCultureStrings[culture];
                if (localDict != null)
                {
                    retStr = localDict[str];
                }
            }
            catch
            {
                try
                {
                    retStr = DefaultCultureStrings[str];
                }
                catch
                {
                    retStr = "";
                }
            }
            return retStr;
        }


        /// <summary>
        /// This works like GetLocalizedUIString, and it also treats a "&lt;culture&gt; - Translate"
        /// placeholder as untranslated.
        /// </summary>
        public static string GetLocalizedErrorCodeString(string str)
        {
            if (DefaultErrorCultureStrings == null)
            {
                InitializeCultureResources();
            }

            string retStr = null;

            // atempt to get culture strings, return default if culture is broken
            try
            {
                // if the user is using non-default culture, get the non-default culture reference
                if (UseLocalCulture && LocalErrorCultureStrings != null)
                {
                    retStr = LocalErrorCultureStrings[str];
                }
                // for each key that didn't get filled in with a local version, fill it in with en-US
                if (retStr == null)
                {
                    retStr = DefaultErrorCultureStrings[str];
                }

                // The placeholder compare uses the code of the table the local strings came from,
                // so a culture matched by its language (de-AT takes de-DE) is covered too. The
                // culture names zh-CN and pt-PT are mapped to the row codes zh-CHS and pt-BR. For
                // example, under culture zh-CN, an entry "zh-CHS - Translate" is replaced by its
                // en-US text.
                string curCode = CultureName;
                foreach (KeyValuePair<string, Dictionary<string, string>> table in SupportedErrorCultureStrings)
                    if (table.Value == LocalErrorCultureStrings) curCode = table.Key;
                if(curCode == "zh-CN")
                {
                    curCode = "zh-CHS";
                }
                if(curCode == "pt-PT")
                {
                    curCode = "pt-BR";
                }
                if(retStr == curCode + " - Translate")
                {
                    try 
                    {
                        Dictionary<string, string> retDict = SupportedErrorCultureStrings["en-US"];
                        if (retDict != null)
                        {
                            retStr = retDict[str];
                        }
                    } catch
                    {
                        try
                        {
                            retStr = DefaultErrorCultureStrings[str];
                        }
                        catch
                        {
                            retStr = "";
                        }
                    }
                }
            }
            catch
            {
                try
                {
                    retStr = DefaultErrorCultureStrings[str];
                }
                catch
                {
                    retStr = "";
                }
            }
            return retStr;
        }

        /// <summary>
        /// The id is the enum type name, "_", then the member name, as in "WeldSeqState_Preflow". A
        /// missing or empty translation gives the member name.
        /// </summary>
        public static string GetLocalizedEnumString(object enumVal)
        {
            try
            {
                string str = GetLocalizedUIString(enumVal.GetType().Name + "_" + enumVal.ToString());
                if (str == null)
                {
                    return enumVal.ToString();
                }
                else if (str == "")
                {
                    return enumVal.ToString();
                }
                else
                {
                    return str;
                }
            }
            catch
            {
                return enumVal.ToString();
            }
        }

        public static string GetEventName(int eventCode)
        {
            try
            {
                // The code is formatted as uppercase hex with no padding. So 0x9001 (36865) looks
                // up "event9001".
                return GetLocalizedErrorCodeString("event" + eventCode.ToString("X"));
            }
            catch
            {
                return "";
            }
        }

        public static string GetEventDescription(int eventCode)
        {
            try
            {
                return GetLocalizedErrorCodeString("eventDesc" + eventCode.ToString("X"));
            }
            catch
            {
                return "";
            }
        }

        public static string GetEventSolution(int eventCode, int solIndex)
        {
            try
            {
                // solIndex is zero-based while ids are one-based. Code 0x9001 with solIndex 0
                // looks up "eventSol9001_1".
                return GetLocalizedErrorCodeString("eventSol" + eventCode.ToString("X") + "_" + (solIndex+1).ToString());
            }
            catch
            {
                return "";
            }
        }

        public static string GetFatalName(int fatalCode)
        {
            try
            {
                return GetLocalizedErrorCodeString("fatal" + fatalCode.ToString("X"));
            }
            catch
            {
                return "";
            }
        }

        public static string GetFatalDescription(int fatalCode)
        {
            try
            {
                return GetLocalizedErrorCodeString("fatalDesc" + fatalCode.ToString("X"));
            }
            catch
            {
                return "";
            }
        }

        public static string GetFatalSolution(int fatalCode, int solIndex)
        {
            try
            {
                return GetLocalizedErrorCodeString("fatalSol" + fatalCode.ToString("X") + "_" + (solIndex+1).ToString());
            }
            catch
            {
                return "";
            }
        }
    }
}
