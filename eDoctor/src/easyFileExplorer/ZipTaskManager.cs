/*
 * Keeps two static registries for zip jobs, both keyed by a string: one of cancellation sources
 * and one of progress counters. A caller adds a token and a progress record under a key, reads the
 * token to cancel or check the job, and increments the counter as files are processed. ClearToken
 * drops both entries at the end. Both dictionaries are shared by all callers in the process.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace eDoctor.easyFileExplorer {
    internal static class ZipTaskManager     {
       
public static CancellationTokenSource GetCancellationToken(string key)
        {
            
// Returns null for an unknown key rather than throwing.
if (!tasksTokens.ContainsKey(key)) return null;
            return tasksTokens[key];
        }
public static CancellationTokenSource AddNewToken(string key)
        {
            
// A second call with the same key returns the existing source, even if it is already cancelled.
if (tasksTokens.ContainsKey(key)) return tasksTokens[key];
            tasksTokens.Add(key, new CancellationTokenSource());
            return tasksTokens[key];
        }
public static void CancelAllTasks()
        {
            
foreach (CancellationTokenSource token in tasksTokens.Values)
            {
                token.Cancel();
            }
        }
public static void CancelZipTask(string key)
        {
            // Throws KeyNotFoundException if the key was never added or was already cleared.
            tasksTokens[key].Cancel();
        }
public static bool IsRunningTast(string key)
        {
            
// Returns false both for unknown keys and for cancelled ones.
return tasksTokens.ContainsKey(key) && !tasksTokens[key].IsCancellationRequested;
        }
public static void ClearToken(string key)
        {
            tasksTokens.Remove(key);
            RemoveExtractProgress(key);
        }
public static ZipProgress GetZipProgress(string key, bool withIncrement=true)
        {
            
// By default each call counts one more file before returning, so a record at 3 is returned at 4.
// Pass false to read without counting. An unknown key throws.
if(withIncrement)
                ZipExtractProgress[key].filesProcessed++;
            return ZipExtractProgress[key];
        }

        private static Dictionary<string, CancellationTokenSource> tasksTokens = new Dictionary<string, CancellationTokenSource>();
public static  Dictionary<string, ZipProgress> ZipExtractProgress=new Dictionary<string, ZipProgress>();
public static event EventHandler ZipProgressChanged;
public static void AddZipProgress(string key,ZipProgress intializeProgress)
        {
            // Throws ArgumentException if the key already has a progress record.
            ZipExtractProgress.Add(key,intializeProgress);
        }
public static void RemoveExtractProgress(string key)
        {
            
try
            {
                
ZipExtractProgress.Remove(key);
            }
            catch
            {
            }
        }
    }
    
/// <summary>
/// Holds the processed and total file counts for one job, both starting at 0.
/// </summary>
public class ZipProgress
    {
        public ZipProgress()
        {
        }
public int filesProcessed = 0;
public int TotalFilesToProcess = 0;
    }
}
