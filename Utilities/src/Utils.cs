using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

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

        /// <summary>
        /// Names of the files in the folder whose name starts with the given text, without their
        /// folder, in name order. A missing folder gives an empty list.
        /// </summary>
        public static List<string> retrieveFolderFileNames(string folder, string fileNamePrefix)
        {
            if (!Directory.Exists(folder))
                return new List<string>();
            return Directory.GetFiles(folder)
                .Select(f => Path.GetFileName(f))
                .Where(f => f.StartsWith(fileNamePrefix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// How many processes of this name run on the machine; the name is given without ".exe".
        /// </summary>
        public static int CountProcessesAlive(string processName)
        {
            return Process.GetProcessesByName(processName).Length;
        }

        /// <summary>
        /// Ends every process of this name; one that has already exited is passed over.
        /// </summary>
        public static void killProcessIfAlive(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch (InvalidOperationException)
                {
                    // it ended on its own meanwhile
                }
            }
        }

        /// <summary>
        /// Runs the action on a background worker with the state and returns at once.
        /// </summary>
        public static void CallAsync(Action<object> action, object state)
        {
            CallAsync(action, state, 0, null);
        }

        /// <summary>
        /// Runs the action on a background worker with the state. When it throws, it is run again
        /// after a second, up to retries more times. Then onCompleted gets the state, on the thread
        /// that called CallAsync when that thread has a synchronization context (the UI thread),
        /// whether the action succeeded or not; the last failure goes to the trace.
        /// </summary>
        public static void CallAsync(Action<object> action, object state, int retries, Action<object> onCompleted)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        action(e.Argument);
                        return;
                    }
                    catch (Exception) when (attempt < retries)
                    {
                        Thread.Sleep(1000);
                    }
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                    Trace.TraceError("CallAsync: " + e.Error);
                onCompleted?.Invoke(state);
                worker.Dispose();
            };
            worker.RunWorkerAsync(state);
        }
    }
}
