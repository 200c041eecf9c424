using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace DataTrek
{
    public static class Utils
    {
        /// <summary>
        /// This machine's first IPv4 address that is not loopback, for config.txt's "ip = auto".
        /// </summary>
        public static string GetIpAddress()
        {
            foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                    return address.ToString();
            }
            return null;
        }

        /// <summary>
        /// Breaks each line at spaces into lines of at most width characters. A word longer than
        /// the width is cut, and empty lines are kept.
        /// </summary>
        public static List<string> WrapLines(List<string> lines, int width)
        {
            List<string> wrapped = new List<string>();
            foreach (string line in lines)
            {
                string current = "";
                foreach (string word in line.Split(' '))
                {
                    string rest = word;
                    while (rest.Length > 0 || current.Length == 0)
                    {
                        string joined = current.Length == 0 ? rest : current + " " + rest;
                        if (joined.Length <= width)
                        {
                            current = joined;
                            break;
                        }
                        if (current.Length > 0)
                        {
                            wrapped.Add(current);
                            current = "";
                        }
                        else
                        {
                            wrapped.Add(rest.Substring(0, width));
                            rest = rest.Substring(width);
                        }
                    }
                }
                wrapped.Add(current);
            }
            return wrapped;
        }

        /// <summary>
        /// The pages needed to show count entries, perPage to a page; 0 for no entries.
        /// </summary>
        public static int GetPageCount(int count, int perPage)
        {
            return (count + perPage - 1) / perPage;
        }
    }
}
