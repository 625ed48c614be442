// Stands in for the client's version lookup: the version of the program that runs.
using System;
using System.Reflection;

namespace Codice.Utils
{
    public static class ApplicationVersion
    {
        public static Version GetExecutingAssemblyVersion()
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            return program.GetName().Version;
        }
    }
}
