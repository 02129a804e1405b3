using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acquisition.Modules.Documents;
using Acquisition.Modules.Documents.Models;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Acquisition.Helpers
{
    /// <summary>
    /// Takes and picks photos, and keeps the list of uploads that have not completed yet so that
    /// they are sent again at the next start or resume.
    /// </summary>
    public static class PhotoManagerHelper
    {
        const string TakenFolder = "Taken";
        const string QueueFile = "queue.json";
        static bool _handlersAdded;

        /// <summary>
        /// Camera photos are kept in Pictures/Taken in the app's storage.
        /// </summary>
        public static DirectoryInfo GetStorageFolder()
        {
            var folder = new DirectoryInfo(Path.Combine(FileSystem.AppDataDirectory, "Pictures", TakenFolder));
            if (!folder.Exists)
                folder.Create();
            return folder;
        }

        /// <summary>
        /// Null when the camera is missing or the user cancels.
        /// </summary>
        public static async Task<MediaFile> TakePhoto()
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                return null;

            return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = TakenFolder,
                Name = DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg",
                PhotoSize = PhotoSize.Full
            });
        }

        /// <summary>
        /// Null when picking is not supported or the user cancels.
        /// </summary>
        public static async Task<MediaFile> PickPhoto()
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported)
                return null;

            return await CrossMedia.Current.PickPhotoAsync();
        }

        /// <summary>
        /// Sends again each queued photo that is not uploading now; entries whose file is gone
        /// are dropped.
        /// </summary>
        public static void RestartUploadingQueued()
        {
            AddHandlers();

            var queue = ReadQueue();
            var toSend = new List<UploadFile>();
            foreach (var file in queue.ToList())
            {
                if (UploadsManager.Instance.Data.Any(d => d.FilePath == file.FilePath))
                    continue;

                if (!File.Exists(file.FilePath))
                {
                    queue.Remove(file);
                    continue;
                }

                // Read now: temporary copies may be cleared before the upload starts.
                file.Bytes = File.ReadAllBytes(file.FilePath);
                toSend.Add(file);
            }
            WriteQueue(queue);

            if (toSend.Any())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var file in toSend)
                        UploadsManager.Instance.AddNewFile(file);
                });
            }
        }

        /// <summary>
        /// Removes the temporary copies the gallery picker leaves.
        /// </summary>
        public static void ClearTemp()
        {
            var temp = new DirectoryInfo(Path.Combine(FileSystem.CacheDirectory, "temp"));
            if (!temp.Exists)
                return;

            foreach (var file in temp.GetFiles())
                file.Delete();
        }

        static void AddHandlers()
        {
            if (_handlersAdded)
                return;
            _handlersAdded = true;

            UploadsManager.Instance.DidAddNewFile += (sender, file) =>
            {
                var queue = ReadQueue();
                if (!queue.Any(d => d.FilePath == file.FilePath))
                {
                    queue.Add(file);
                    WriteQueue(queue);
                }
            };
            UploadsManager.Instance.DidCompletedFileUpload += (sender, file) =>
            {
                var queue = ReadQueue();
                queue.RemoveAll(d => d.FilePath == file.FilePath);
                WriteQueue(queue);
            };
        }

        static string QueuePath
        {
            get { return Path.Combine(GetStorageFolder().Parent.FullName, QueueFile); }
        }

        static List<UploadFile> ReadQueue()
        {
            if (!File.Exists(QueuePath))
                return new List<UploadFile>();

            return JsonConvert.DeserializeObject<List<UploadFile>>(File.ReadAllText(QueuePath)) ?? new List<UploadFile>();
        }

        /// <summary>
        /// The photo's bytes are left out: they are read again from its file.
        /// </summary>
        static void WriteQueue(List<UploadFile> queue)
        {
            File.WriteAllText(QueuePath, JsonConvert.SerializeObject(queue.Select(d => new { d.Filename, d.FilePath, d.Type, d.Category, d.Size, d.Date })));
        }
    }
}
