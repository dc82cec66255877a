using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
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
            return path.EndsWith("\\") || path.EndsWith("/") ? path : path + "\\";
        }

        public static string GetMacAddress(bool withSeparators = false)
        {
            var mac = GetAllMacAddresses().FirstOrDefault() ?? "000000000000";
            return withSeparators ? string.Join(":", Enumerable.Range(0, mac.Length / 2).Select(i => mac.Substring(i * 2, 2))) : mac;
        }

        public static List<string> GetAllMacAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(m => m.Length > 0 && m.Trim('0').Length > 0)
                .ToList();
        }
    }
}
