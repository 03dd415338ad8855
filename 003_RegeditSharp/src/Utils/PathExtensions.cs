namespace RegeditSharp.Utils;

internal static class PathExtensions
{
    extension(Path)
    {
        /// <summary>
        /// What .NET Core offers and net48 lacks: whether the path names one place whatever the
        /// current drive or folder is (C:\x, \\server\share, or /x where '/' separates folders).
        /// </summary>
        public static bool IsPathFullyQualified(string path)
        {
            if (path.Length >= 2 && path[0] is '\\' or '/' && path[1] is '\\' or '/') return true;
            if (path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && path[2] is '\\' or '/') return true;
            return Path.DirectorySeparatorChar == '/' && path.StartsWith("/");
        }
    }
}
