/*
 * Xunit tests that load registry-style files through ITCTest and check how IPToCountry counts and
 * looks up networks, plus what Main prints. NetworkCodeCount is static and shared across every
 * instance and test, so each count check compares against the value read before acting.
 */
using System;
using System.IO;
using Xunit;

using CyroLix.Utils.Net;

namespace CyroLix
{
    public class ITCTestTests {

        public ITCTestTests() {
            // Relative resource paths in the tests resolve against this directory.
            Directory.SetCurrentDirectory(Path.Combine(AppContext.BaseDirectory, "../../../../itctest"));
        }

        [Fact]
        public void LoadCountsOnlyIpv4Records() {
            int before = IPToCountry.NetworkCodeCount;
            new ITCTest().LoadIpCountryTable("resources/arin.latest");
            // The arin file is expected to add exactly two ipv4 networks to the shared counter.
            Assert.Equal(before + 2, IPToCountry.NetworkCodeCount);
        }

        [Fact]
        public void GetCountryFindsTheNetworkAcrossFiles() {
            ITCTest test = new ITCTest();
            test.LoadIpCountryTable("resources/apnic.latest");
            test.LoadIpCountryTable("resources/arin.latest");
            Assert.Equal("US", test.Ip2Country.GetCountry("203.0.113.64"));
            Assert.Equal("US", test.Ip2Country.GetCountry("203.0.113.72"));
            // .72 matching but .73 not shows a range's End is inclusive.
            Assert.Null(test.Ip2Country.GetCountry("203.0.113.73"));
            Assert.Null(test.Ip2Country.GetCountry("192.0.2.1"));
        }

        [Fact]
        public void MainPrintsCountAndCountries() {
            int before = IPToCountry.NetworkCodeCount;
            StringWriter output = new StringWriter();
            // Redirecting Console captures Main's printed lines for the asserts below.
            Console.SetOut(output);
            ITCTest.Main(new string[0]);
            string text = output.ToString();
            Assert.Contains("(" + (before + 5) + " networks)", text);
            Assert.Contains("203.0.113.72: US", text);
            Assert.Contains("203.0.113.134: JP", text);
            Assert.Contains("203.0.113.73: BR", text);
        }
    }
}
