/*
 * Keeps IPv4 address ranges read from pipe-delimited registry lines, each tagged with a country
 * code, and answers which range holds a given address. Load may run repeatedly, adding to one list
 * and re-sorting it, and GetCountry binary-searches that sorted list.
 */
using System;
using System.IO;
using System.Collections;

namespace CyroLix.Utils.Net
{
    public class IPToCountry {

        private class Network : IComparable {
            public uint Start;
            public uint End;
            public string Country;

            public int CompareTo(object other) {
                // Ordering uses only Start, which BinarySearch relies on.
                return Start.CompareTo(((Network)other).Start);
            }
        }

        public static int NetworkCodeCount = 0;

        private ArrayList networks = new ArrayList();

        public void Load(StreamReader reader) {
            string line;
            while ((line = reader.ReadLine()) != null) {
                string[] fields = line.Split('|');
                // Lines with fewer than seven fields or a type other than ipv4 are skipped.
                if (fields.Length < 7 || fields[2] != "ipv4")
                    continue;

                Network network = new Network();
                network.Country = fields[1];
                network.Start = ToNumber(fields[3]);
                // Field 4 is an address count, so start .64 with count 9 ends at .72.
                network.End = network.Start + uint.Parse(fields[4]) - 1;
                networks.Add(network);
                NetworkCodeCount++;
            }
            // The sort covers all ranges loaded so far, including earlier files.
            networks.Sort();
        }

        public string GetCountry(string ip) {
            Network probe = new Network();
            probe.Start = ToNumber(ip);
            int index = networks.BinarySearch(probe);
            if (index < 0)
                index = ~index - 1;
            // Negative means the address precedes every range; the End check rejects gaps.
            if (index < 0 || probe.Start > ((Network)networks[index]).End)
                return null;
            return ((Network)networks[index]).Country;
        }

        private static uint ToNumber(string ip) {
            uint number = 0;
            foreach (string part in ip.Split('.'))
                number = number * 256 + uint.Parse(part);
            return number;
        }
    }
}
