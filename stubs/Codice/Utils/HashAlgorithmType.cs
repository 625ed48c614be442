// Stand-in for the client library's list of hashing algorithms a repository can use for contents.
namespace Codice.Utils
{
    public enum HashAlgorithmType
    {
        MD5,
        SHA1
    }
}
