// Stand-in for the app library's installer download: the installer is on this machine, so it is
// copied into a folder of the temporary folder, reporting progress as it goes.
using System;
using System.IO;

namespace CodiceApp
{
    public class DownloadTask
    {
        public static DownloadTask Get()
        {
            return new DownloadTask();
        }

        // Runs on the calling thread; progress goes from 0 to 100. Returns the copy's path.
        public string Download(string installerPath, Action<int> progress)
        {
            string targetDirectory = Path.Combine(Path.GetTempPath(), "newversion");
            Directory.CreateDirectory(targetDirectory);
            string target = Path.Combine(targetDirectory, Path.GetFileName(installerPath));

            using (FileStream source = File.OpenRead(installerPath))
            using (FileStream destination = File.Create(target))
            {
                byte[] buffer = new byte[BUFFER_SIZE];
                long copied = 0;
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destination.Write(buffer, 0, read);
                    copied += read;
                    progress(source.Length == 0 ? 100 : (int)(copied * 100 / source.Length));
                }
            }

            progress(100);
            return target;
        }

        const int BUFFER_SIZE = 64 * 1024;
    }
}
