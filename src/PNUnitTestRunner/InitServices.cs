/*
 * Offers an NUnit service setup entry point whose body is empty, so calling it has no effect.
 */
using PNUnit.Agent;
using PNUnit.Framework;

namespace PNUnitTestRunner
{
    public class InitServices
    {
        public static void InitNUnitServices()
        {
        }
    }
}
