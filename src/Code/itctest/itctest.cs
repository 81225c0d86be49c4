/*
 * Benchmarks an IP-to-country lookup. Main loads four registry files into the one shared
 * Ip2Country instance, recording elapsed time and heap growth. It then reads a list of addresses,
 * times a lookup of each, and prints the throughput and three sample lookups.
 */
using System;
using System.IO;
using System.Collections;

using CyroLix.Utils.Net;

namespace CyroLix
{
    public class ITCTest {

        public IPToCountry Ip2Country = new IPToCountry();

        /// <summary>
        /// Each call passes one more file to the same Ip2Country instance, so the tables must be
        /// loaded before any lookup.
        /// </summary>
        public void LoadIpCountryTable(string name) {
            // FileMode.Open throws if the file does not exist.
            FileStream istream = new FileStream(name, FileMode.Open);
            StreamReader reader = new StreamReader(istream);

            Ip2Country.Load(reader);

            reader.Close();
            istream.Close();
        }

        /// <summary>
        /// Returns each line as an unparsed, untrimmed string, and an empty file gives an empty
        /// list.
        /// </summary>
        public ArrayList LoadIpList(string name) {
            ArrayList iplist = new ArrayList();
            FileStream istream = new FileStream(name, FileMode.Open);
            StreamReader reader = new StreamReader(istream);

            string line;
            while ((line = reader.ReadLine()) != null)
                iplist.Add(line);

            reader.Close();
            istream.Close();
            return iplist;
        }

        [STAThread]
        public static void Main(string[] args) {
            ITCTest test = new ITCTest();

            // Passing true lets a collection run first, so leftover garbage is kept out of the
            // baseline.
            long memStart = GC.GetTotalMemory(true);
            DateTime tablesStart = DateTime.Now;
            test.LoadIpCountryTable("resources/apnic.latest");
            test.LoadIpCountryTable("resources/arin.latest");
            test.LoadIpCountryTable("resources/lacnic.latest");
            test.LoadIpCountryTable("resources/ripencc.latest");
            DateTime tablesEnd = DateTime.Now;

            // Collecting again keeps memEnd to objects still referenced, mainly the loaded tables.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            long memEnd = GC.GetTotalMemory(true);

            DateTime listStart = DateTime.Now;
            ArrayList iplist = test.LoadIpList("iplist.txt");
            DateTime listEnd = DateTime.Now;

            // Integer division truncates, so a growth of 1,500 bytes prints as 1KB.
            Console.WriteLine("Max memory taken by the tables: {0}KB", (memEnd - memStart) / 1024);
            Console.WriteLine("IP tables loaded in {0} ({1} networks)", tablesEnd - tablesStart, IPToCountry.NetworkCodeCount);
            Console.WriteLine("IP list loaded in {0} ({1} ip addresses)", listEnd - listStart, iplist.Count);

            Console.WriteLine("Testing ip look-up speed...");
            DateTime lookupStart = DateTime.Now;
            // The results are discarded because only the total time is measured.
            foreach (string ip in iplist)
                test.Ip2Country.GetCountry(ip);
            DateTime lookupEnd = DateTime.Now;
            TimeSpan lookupTime = lookupEnd - lookupStart;

            // The rate is count / ms * 1000, so 50,000 addresses in 250 ms gives 200,000 ip/s.
            Console.WriteLine("{0} addresses were translated in {1} ({2} ip/s)", iplist.Count, lookupTime, (int)(iplist.Count / lookupTime.TotalMilliseconds * 1000));

            Console.WriteLine("Country code for 203.0.113.72: {0}", test.Ip2Country.GetCountry("203.0.113.72"));
            Console.WriteLine("Country code for 203.0.113.134: {0}", test.Ip2Country.GetCountry("203.0.113.134"));
            Console.WriteLine("Country code for 203.0.113.73: {0}", test.Ip2Country.GetCountry("203.0.113.73"));
        }
    }
}
