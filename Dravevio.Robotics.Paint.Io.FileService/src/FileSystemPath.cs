namespace Dravevio.Robotics.Paint.Io.FileService
{
    using System;
    using System.IO;

    /// <summary>
    /// Class to solve issues between / and \\. Also case sensetive problems. I will always convert to use / and without trailing 
    /// PathSeperator except root
    /// </summary>
    public class FileSystemPath
    {
        /// <summary>
        /// Private constructor, ensure people can't use this class
        /// </summary>
        private FileSystemPath()
        {
        }

        /// <summary>
        /// Compares two paths. Will convert them to the same type / case / type of separator
        /// </summary>
        /// <param name="path">Path 1 to compare with</param>
        /// <param name="itemPath">Path 2 to compare with</param>
        /// <returns>Same or not same</returns>
        public static bool ComparePath(string path, string itemPath)
        {
            // Both sides are normalised first, so null and "" each become "/", and "a\b\" becomes
            // "/a/b".
            path = ConvertToLowerUnixPath(path);
            itemPath = ConvertToLowerUnixPath(itemPath);

            // who dooesn't have the same length can't be the same
            if (itemPath.Length != path.Length) { return false; }

            // check if it's the same
            return itemPath.Equals(path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// check if the item is located in the path
        /// Item is a file or a directory
        /// path is a directory. Doesn't have to exist
        /// We are checking if the item exists in the path but not in a sub-directory (SearchOption.TopDirectoryOnly)
        /// </summary>
        /// <param name="path">part of the path of the item</param>
        /// <param name="item">The item we are checking to see if it's in the path</param>
        /// <returns>True if it's in the path</returns>
        public static bool InPath(string path, string item)
        {
            return InPath(path, item, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Check if a directory or file is located in a specific directory
        /// </summary>
        /// <param name="path">path to directory</param>
        /// <param name="itemPath">path to file or directory</param>
        /// <param name="searchOption">Search in top directory or all subdirectories</param>
        /// <returns>True if item is located within this path</returns>
        public static bool InPath(string path, string itemPath, SearchOption searchOption)
        {
            path = ConvertToLowerUnixPath(path);
            itemPath = ConvertToLowerUnixPath(itemPath);

            // Empty segments are removed, so "/a//b" and "a/b" both split into ["a","b"].
            string[] itemPathSplit = SplitPath(itemPath);
            string[] pathSplit = SplitPath(path);

            // path can't be longer than item path
            if (itemPathSplit.Length < pathSplit.Length) { return false; }


            // if we only want the directory and not the subdirectories
            if (searchOption == SearchOption.TopDirectoryOnly && pathSplit.Length + 1 != itemPathSplit.Length)
            {
                return false;
            }

            // paths within the directory must be the same
            for (int i = 0; i < pathSplit.Length; ++i)
            {
                if (!pathSplit[i].Equals(itemPathSplit[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts path to a unix path
        /// </summary>
        /// <param name="path">path to convert</param>
        /// <returns>convertet path</returns>
        public static string ConvertToLowerUnixPath(string path)
        {
            try
            {
                // if we have no path, we are creating directories in the default root.
                if (String.IsNullOrEmpty(path)) { return "/"; }

                // path should start with a separator
                if (!path.StartsWith("\\") && !path.StartsWith("/"))
                {
                    path = "/" + path;
                }

                // check if last char is a backslash/slash unix/windows
                // if it is then we cut it off and return the rest
                if (path.Length > 1)
                {
                    if (path.EndsWith("\\") || path.EndsWith("/"))
                    {
                        path = path.Substring(0, path.Length - 1);
                    }
                }

                // replaces windows backslash with unix /
                return path.Replace(@"\", "/");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Splits the path using valid pathseperators: \\ and / 
        /// </summary>
        /// <param name="path">Path to split</param>
        /// <returns>A string set of all parts in the path</returns>
        public static string[] SplitPath(string path)
        {
            // Splits on both '/' and '\', so a filename holding either yields more than one part.
            return RemoveEmptyStrings(path.Split(new[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar }));
        }

        /// <summary>
        /// Removes the emtpty space from split
        /// </summary>
        /// <param name="pathSplit">string array</param>
        /// <returns>Array without empty items</returns>
        private static string[] RemoveEmptyStrings(string[] pathSplit)
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            foreach(string s in pathSplit)
            {
                if (s.Length > 0) {list.Add(s); }
            }

            return list.ToArray();
        }
    }
}
