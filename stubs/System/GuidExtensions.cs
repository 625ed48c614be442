// Stand-in for the client library's short form of an id: the first eight hex digits of the guid.
namespace System
{
    public static class GuidExtensions
    {
        public static string GetShortGuidString(this Guid guid)
        {
            return guid.ToString("N").Substring(0, 8);
        }
    }
}
