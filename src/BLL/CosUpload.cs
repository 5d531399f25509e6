using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CaltaTo.Utils.Logger;
using CosStorage;

namespace CaltaTo.BLL
{
    /// <summary>
    /// Uploads a courseware file to the object storage on a worker thread, before
    /// HttpRequest.AddCourseware registers it. The callbacks take the key given to Upload.
    /// </summary>
    public static class CosUpload
    {
        private static readonly ObjectStorage storage = ObjectStorage.FromSetting();
        private static readonly List<CancellationTokenSource> running = new List<CancellationTokenSource>();

        /// <summary>(key, percent): 0 when the upload starts, then the share sent.</summary>
        public static Action<string, int> onUploadProgress;

        /// <summary>(key, ok, the file's address or the reason it failed). Not called for a cancelled upload.</summary>
        public static Action<string, bool, string> onUploadComplete;

        /// <summary>
        /// Starts uploading the local file, stored under its file name.
        /// </summary>
        public static void Upload(string localPath, string key)
        {
            var cancel = new CancellationTokenSource();
            lock (running)
            {
                running.Add(cancel);
            }
            Task.Run(() =>
            {
                string url;
                try
                {
                    url = storage.Put(localPath, Path.GetFileName(localPath), percent => onUploadProgress?.Invoke(key, percent), cancel.Token);
                }
                catch (OperationCanceledException)
                {
                    LogHelper.Info($"课件上传：已取消 {key}");
                    return;
                }
                catch (Exception e)
                {
                    LogHelper.Error($"课件上传：上传失败 {key} {e.Message}");
                    onUploadComplete?.Invoke(key, false, e.Message);
                    return;
                }
                finally
                {
                    lock (running)
                    {
                        running.Remove(cancel);
                    }
                }
                LogHelper.Info($"课件上传：上传完成 {key} {url}");
                onUploadComplete?.Invoke(key, true, url);
            });
        }

        /// <summary>
        /// Stops the running upload; the part sent is removed.
        /// </summary>
        public static void CancelUpload()
        {
            lock (running)
            {
                running.ForEach(c => c.Cancel());
            }
        }
    }
}
