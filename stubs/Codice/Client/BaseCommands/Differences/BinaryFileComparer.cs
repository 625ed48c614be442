// Stands in for the client's binary file comparison: whether two files hold the same bytes.
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Codice.Client.BaseCommands.Differences
{
    public static class BinaryFileComparer
    {
        public static bool AreEqual(string file1, string file2)
        {
            if (file1 == null || file2 == null)
                return file1 == file2;

            if (new FileInfo(file1).Length != new FileInfo(file2).Length)
                return false;

            return GetHash(file1).SequenceEqual(GetHash(file2));
        }

        static byte[] GetHash(string file)
        {
            using (FileStream stream = File.OpenRead(file))
                return SHA256.HashData(stream);
        }
    }
}
