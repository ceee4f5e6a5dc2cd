using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Helpers shared by every part of the program.
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// Writes the rows to the file, one a line, replacing what it held.
        /// </summary>
        public static void createFileAndInsertData(string filePathName, List<string> rows)
        {
            File.WriteAllLines(filePathName, rows, Encoding.UTF8);
        }

        /// <summary>
        /// Writes the text to the file, replacing what it held.
        /// </summary>
        public static void createFileAndInsertData(string filePathName, string data)
        {
            File.WriteAllText(filePathName, data, Encoding.UTF8);
        }

        /// <summary>
        /// The file's lines as a list of strings, typed dynamic so that the sync beans can hold
        /// them as their object lists.
        /// </summary>
        public static List<dynamic> createListFromFileRows(string filePathName)
        {
            return File.ReadAllLines(filePathName, Encoding.UTF8).Cast<dynamic>().ToList();
        }

        /// <summary>
        /// Deletes every file named fileName (with or without its extension) in the folder and
        /// its subfolders.
        /// </summary>
        public static void deleteFilesFromFolderAndSubFolder(string folder, string fileName)
        {
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                if (Path.GetFileName(file) == fileName || Path.GetFileNameWithoutExtension(file) == fileName)
                {
                    File.Delete(file);
                }
            }
        }
    }
}
