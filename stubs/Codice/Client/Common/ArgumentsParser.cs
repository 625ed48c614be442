// Stands in for the client library's command-line splitter: arguments separated by spaces, double quotes keeping spaces inside one.
using System.Collections.Generic;
using System.Text;

namespace Codice.Client.Common
{
    public static class ArgumentsParser
    {
        public static string[] ParseArguments(string commandLine)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(commandLine))
                return result.ToArray();

            StringBuilder current = new StringBuilder();
            bool inQuotes = false;
            bool hasArgument = false;

            foreach (char c in commandLine)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasArgument = true;
                    continue;
                }

                if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasArgument)
                        result.Add(current.ToString());
                    current.Clear();
                    hasArgument = false;
                    continue;
                }

                current.Append(c);
                hasArgument = true;
            }

            if (hasArgument)
                result.Add(current.ToString());

            return result.ToArray();
        }
    }
}
