// Stand-in for the cloud object storage that takes the courseware uploads, a server that can't
// be had here. Its "bucket" is a folder on this machine: the CALTATO_COS_DIR environment
// variable, or CaltaTo.Cos under the temp folder. An object is copied in chunks, with the
// progress reported after each one; a cancelled copy is removed. The object's address is its
// file:// URL.
using System;
using System.IO;
using System.Threading;

namespace CosStorage
{
    public class ObjectStorage
    {
        public const int ChunkSize = 64 * 1024;

        public ObjectStorage(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }

        /// <summary>The bucket folder from the setting, or the default one in the temp folder.</summary>
        public static ObjectStorage FromSetting()
        {
            string folder = Environment.GetEnvironmentVariable("CALTATO_COS_DIR");
            return new ObjectStorage(string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "CaltaTo.Cos") : folder);
        }

        /// <summary>
        /// Stores a local file under objectName, calling progress with 0 and then the percent done
        /// after each chunk. Returns the object's address; throws OperationCanceledException when
        /// cancelled, leaving no object behind.
        /// </summary>
        public string Put(string localPath, string objectName, Action<int> progress, CancellationToken cancel)
        {
            Directory.CreateDirectory(Folder);
            string target = Path.Combine(Folder, objectName);
            try
            {
                using (var source = File.OpenRead(localPath))
                using (var destination = File.Create(target))
                {
                    long total = source.Length, done = 0;
                    var buffer = new byte[ChunkSize];
                    int read;
                    progress(0);
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cancel.ThrowIfCancellationRequested();
                        destination.Write(buffer, 0, read);
                        done += read;
                        progress((int)(done * 100 / total));
                    }
                }
                cancel.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                File.Delete(target);
                throw;
            }
            return new Uri(target).AbsoluteUri;
        }
    }
}
