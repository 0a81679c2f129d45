using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GARSAREX.Support
{
    /// <summary>
    /// Builds a MAC-to-IP map from the output of the Windows arp tool.
    /// </summary>
    public static class ARPMapping
    {
        /// <summary>
        /// The key is the uppercased MAC address and the value is the IP. The shared dictionary is
        /// cleared and refilled on each load.
        /// </summary>
        public static Dictionary<string, string> IPLookup { get; } = new Dictionary<string, string>();

        public static void LoadARPTable()
        {
            var psi = new ProcessStartInfo
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                FileName = "C:\\Windows\\System32\\arp.exe",
                Arguments = "-a"
            };
            // The arp path is fixed to the Windows system directory, so Process.Start throws where
            // that file is absent. The process is disposed on return, releasing its handle.
            using var process = Process.Start(psi);

            // Read the standard output of arp.
            string strOutput = process.StandardOutput.ReadToEnd();
            var lst = strOutput.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None).ToList();

            IPLookup.Clear();
            foreach (var ln in lst)
            {
                if (!string.IsNullOrEmpty(ln))
                {
                    // Only entry rows carry the type word "dynamic" or "static", so header and
                    // blank lines are skipped. Columns are split on spaces as IP, MAC, type.
                    if (ln.Contains("dynamic") || ln.Contains("static"))
                    {
                        var parts = ln.Split(new[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                        var macAddress = parts[1].Trim().ToUpper();

                        // When one MAC appears on several interfaces, the first IP listed is kept.
                        if (!IPLookup.ContainsKey(macAddress))
                        {
                            IPLookup.Add(macAddress, parts[0].Trim());
                        }
                    }
                }
            }
        }
    }
}
