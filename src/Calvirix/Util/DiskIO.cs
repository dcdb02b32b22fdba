using System.Collections.Generic;
using System.IO;

namespace Calvirix.Util
{
    public static class DiskIO
    {
        /// <summary>
        /// Moves a file, replacing a file already at the destination.
        /// </summary>
        public static void MoveFile(string from, string to)
        {
            DeleteFile(to);
            File.Move(from, to);
        }

        public static void DeleteFile(string file)
        {
            if (File.Exists(file))
                File.Delete(file);
        }

        public static void DeleteFiles(List<string> files)
        {
            foreach (string file in files)
                DeleteFile(file);
        }

        /// <summary>
        /// For example, "Output/remit.xlsx" and 2 give "Output/remit_2.xlsx".
        /// </summary>
        public static string NthFileName(string file, int n)
        {
            return Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_" + n + Path.GetExtension(file));
        }
    }
}
