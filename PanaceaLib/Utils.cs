using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.NetworkInformation;

namespace PanaceaLib
{
    public static partial class Utils
    {
        /// <summary>
        ///     The command line as key=value pairs; a bare key has an empty value.
        /// </summary>
        public static NameValueCollection StartupArgs { get; } = new NameValueCollection();

        public static void ReadStartupArgs(IEnumerable<string> args)
        {
            foreach (var arg in args)
            {
                var index = arg.IndexOf('=');
                if (index < 0)
                    StartupArgs[arg] = "";
                else
                    StartupArgs[arg.Substring(0, index)] = arg.Substring(index + 1);
            }
        }

        /// <summary>
        ///     The program's folder, with a trailing separator.
        /// </summary>
        public static string Path()
        {
            var path = AppDomain.CurrentDomain.BaseDirectory;
            return path.EndsWith("\\") || path.EndsWith("/") ? path : path + System.IO.Path.DirectorySeparatorChar;
        }

        // Loops, not lambdas: the compiler-made lambda cache of this class also holds the WPF handlers of
        // Utils.Keyboard.cs, which can't load where WPF is missing (the tests under Mono).
        public static string GetMacAddress(bool withSeparators = false)
        {
            var macs = GetAllMacAddresses();
            var mac = macs.Count > 0 ? macs[0] : "000000000000";
            if (!withSeparators)
                return mac;
            var parts = new List<string>();
            for (var i = 0; i + 1 < mac.Length; i += 2)
                parts.Add(mac.Substring(i, 2));
            return string.Join(":", parts);
        }

        public static List<string> GetAllMacAddresses()
        {
            var up = new List<string>();
            var down = new List<string>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                var mac = nic.GetPhysicalAddress().ToString();
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback || mac.Trim('0').Length == 0)
                    continue;
                (nic.OperationalStatus == OperationalStatus.Up ? up : down).Add(mac);
            }
            up.AddRange(down);
            return up;
        }
    }
}
