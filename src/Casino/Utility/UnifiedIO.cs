using System.IO;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// File access in one place for the caches, over System.IO.
    /// </summary>
    public static class UnifiedIO
    {
        public static class File
        {
            public static bool Exists(string path)
            {
                return System.IO.File.Exists(path);
            }

            /// <summary>
            /// Creates (or empties) the file, and its folder if needed.
            /// </summary>
            public static void CreateEmpty(string path)
            {
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                }
            }

            public static Stream GetReadStream(string path)
            {
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            /// <summary>
            /// Opens the file for writing at its start without cutting it, so a caller can seek
            /// to the end to append.
            /// </summary>
            public static Stream GetWriteStream(string path)
            {
                return new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
            }

            /// <summary>
            /// Gives the file the new name in the same folder, replacing a file of that name.
            /// </summary>
            public static void Rename(string path, string newFileName)
            {
                string target = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, Path.GetFileName(newFileName));
                System.IO.File.Move(path, target, true);
            }

            /// <summary>
            /// Deletes the file if it is there; a failure is logged, not thrown.
            /// </summary>
            public static void SafeDelete(string path)
            {
                try
                {
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }
                }
                catch (IOException e)
                {
                    Singleton<Log>.instance.LogException(e, "UnifiedIO.File.SafeDelete could not delete path={0}", path);
                }
                catch (System.UnauthorizedAccessException e)
                {
                    Singleton<Log>.instance.LogException(e, "UnifiedIO.File.SafeDelete could not delete path={0}", path);
                }
            }
        }
    }
}
