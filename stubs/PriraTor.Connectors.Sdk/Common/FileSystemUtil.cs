// Stand-in for the PriraTor host SDK: file path helpers.

using System.IO;

namespace PriraTor.Connectors.Sdk.Common
{
    public static class FileSystemUtil
    {
        /// <summary>
        /// The full path, with a relative path resolved against the base directory.
        /// </summary>
        public static string GetFullPath(string path, string base_directory)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            if (Path.IsPathRooted(path) || string.IsNullOrEmpty(base_directory))
            {
                return Path.GetFullPath(path);
            }

            return Path.GetFullPath(Path.Combine(base_directory, path));
        }
    }
}
