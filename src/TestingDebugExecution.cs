/*
 * Builds fixed command lines and PNUnitTestInfo objects for running GUI tests under a debugger.
 * The two argument arrays differ only in their second element. Both end with the absolute path of
 * a pnunit-netcore folder next to the folder that holds the executing assembly. Every test info
 * uses the same assembly name, output file and leading workspace path and differs only in its
 * extra parameters. Each takes its name from the fully qualified test name through GetTestName.
 */
using PNUnit.Framework;

using System;
using System.IO;
using System.Reflection;

namespace PlasticAvalonia
{
    internal static class TestingDebugExecution
    {
        internal static string[] GetApplicationArgs()
        {
            // "/tmp/1234.txt" here is the same path that the test infos below set as OutputFile.
            return new string[]
            {
                "path",
                "--switch",
                "--test",
                "/tmp/1234.txt",
                Path.GetFullPath(Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "../pnunit-netcore"))
            };
        }
        internal static string[] GetApplicationConfigureArgs()
        {
            return new string[]
            {
                "path",
                "--configure",
                "--test",
                "/tmp/1234.txt",
                Path.GetFullPath(Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "../pnunit-netcore"))
            };
        }

        internal static PNUnitTestInfo GetTestInfo(string testToRun)
        {
            // "--switch --test" is passed as one parameter string, not as two entries.
            return new PNUnitTestInfo(
                GetTestName(testToRun), "guitest.dll", testToRun,
                new string[] { 
                "/tmp/wkspaces", 
                "localhost:8084", 
                "--switch --test"}, String.Empty, String.Empty, new string[] { }, String.Empty)
            { OutputFile = "/tmp/1234.txt" };
        }

        /// <summary>
        /// Adds a relative client path as a fourth parameter after the option string.
        /// </summary>
        internal static PNUnitTestInfo GetTestInfoWithCm(string testToRun)
        {
            return new PNUnitTestInfo(
                GetTestName(testToRun), "guitest.dll", testToRun,
                new string[] { 
                "/tmp/wkspaces", 
                "localhost:8084", 
                "--switch --test",
                "../client/cm"}, String.Empty, String.Empty, new string[] { }, String.Empty)
            { OutputFile = "/tmp/1234.txt" };
        }

        internal static PNUnitTestInfo GetTestInfoWithMergeTool(string testToRun)
        {
            return new PNUnitTestInfo(
                GetTestName(testToRun), "guitest.dll", testToRun,
                new string[] { 
                "/tmp/wkspaces", 
                "localhost:8084", 
                "--switch --test",
                "../client/mergetool"}, String.Empty, String.Empty, new string[] { }, String.Empty)
            { OutputFile = "/tmp/1234.txt" };
        }

        /// <summary>
        /// Lists two server addresses before the option string, so the options move to the fourth
        /// position.
        /// </summary>
        internal static PNUnitTestInfo GetTestInfoMultipleServers(
            string testToRun)
        {
            return new PNUnitTestInfo(
                GetTestName(testToRun), "guitest.dll", testToRun,
                new string[] { "/tmp/wkspaces", 
                "localhost:8084",  
                "localhost:8083",
                "--switch --test" },
                String.Empty, String.Empty, new string[] { }, String.Empty)
            { OutputFile = "/tmp/1234.txt" };
        }

        /// <summary>
        /// Returns the text after the last dot: "Suite.Tests.OpenBranch" gives "OpenBranch", a name
        /// without dots comes back unchanged, and a trailing dot gives an empty string.
        /// </summary>
        static string GetTestName(string testToRun)
        {
            int lastDivisor = testToRun.LastIndexOf(".");

            if (lastDivisor == -1)
                return testToRun;

            return testToRun.Substring(lastDivisor + 1);
        }
    }
}
