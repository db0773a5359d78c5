using System;
using System.IO;


namespace nortero.IO
{
    public class AppFolders
    {
        private AppFolders()
        {
        }

        /// <summary>
        /// Returns a CommonApplicationData folder.
        /// </summary>
        /// <param name="dirs">array of sub-dirs that go after the CommonApplicationData folder</param>
        /// <returns></returns>
        public static string GetAppFolder(params string[] dirs)
        {
            // Slot 0 is filled with the CommonApplicationData root, and the sub-directories are
            // shifted in after it.
            string[] s = new string[dirs.Length + 1];
            Array.Copy(dirs, 0, s, 1, dirs.Length);
            s[0] = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(s);
        }

        /// <summary>
        /// Creates a temporary directory under the temporary user directory, using a random file name.
        /// </summary>
        /// <returns></returns>
        public static string CreateTemporaryDirectory()
        {
            // GetRandomFileName gives a random name, so repeated calls create separate
            // directories.
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);

            return tempDirectory;
        }
    }
}
