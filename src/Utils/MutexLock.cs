using System;
using System.Threading;

namespace CaltaTo.Utils
{
    /// <summary>
    /// Runs code under a named (machine-wide) mutex.
    /// </summary>
    public static class MutexLock
    {
        /// <summary>
        /// Runs action while holding the mutex named key, waiting for it if another holds it.
        /// </summary>
        public static void MutexExec(string key, Action action)
        {
            using (var mutex = new Mutex(false, key))
            {
                mutex.WaitOne();
                try
                {
                    action();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// A mutex name for a file path (or any text): path separators are not allowed in it.
        /// </summary>
        public static string GetFilePathMutexKey(string filePath)
        {
            return "CaltaTo_" + MD5Encrypt.Encrypt(filePath);
        }
    }
}
