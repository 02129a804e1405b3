// Stand-in for the Plugin.Media package (Xam.Plugin.Media, not served here): the camera and the
// gallery picker. The host plays the user: it sees the open request and gives a file or cancels.
//
// Host hooks:
//   MediaRequest CrossMedia.PendingRequest    the open camera/gallery request, null if none.
//   event Action<MediaRequest> CrossMedia.Requested   raised when the app opens one.
//   MediaRequest: bool IsCamera, StoreCameraMediaOptions CameraOptions, PickMediaOptions PickOptions,
//     MediaFile Complete(string sourcePath)   the user took/chose that file: the camera copies it to
//                                             <MediaStorage.Root>/<Directory>/<Name> (a free name),
//                                             the gallery to <FileSystem.CacheDirectory>/temp;
//     void Cancel()                           the user backed out: the app gets null.
//   MediaStorage.Root { get; set; }           where the camera stores; default (null) is
//                                             <FileSystem.AppDataDirectory>/Pictures, as a phone's
//                                             app pictures folder.
//   MediaImplementation (CrossMedia.Current): IsCameraAvailable, IsTakePhotoSupported,
//                                             IsPickPhotoSupported are settable (default true).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Full, Large, Medium, Small }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
    }

    public class MediaFile : IDisposable
    {
        readonly Func<Stream> streamGetter;
        bool disposed;

        /// <summary>
        /// The external-storage stream getter is ignored here and never kept.
        /// </summary>
        public MediaFile(string path, Func<Stream> streamGetter, Func<Stream> streamGetterForExternalStorage = null, string albumPath = null)
        {
            Path = path;
            AlbumPath = albumPath;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }
        public string AlbumPath { get; }

        public Stream GetStream()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(MediaFile));
            return streamGetter != null ? streamGetter() : File.OpenRead(Path);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class MediaStorage
    {
        static string root;

        public static string Root
        {
            get { return root ?? Path.Combine(FileSystem.AppDataDirectory, "Pictures"); }
            set { root = value; }
        }
    }

    public class MediaRequest
    {
        readonly TaskCompletionSource<MediaFile> source = new TaskCompletionSource<MediaFile>();

        internal MediaRequest(StoreCameraMediaOptions camera, PickMediaOptions pick)
        {
            CameraOptions = camera;
            PickOptions = pick;
        }

        public bool IsCamera { get { return CameraOptions != null; } }
        public StoreCameraMediaOptions CameraOptions { get; }
        public PickMediaOptions PickOptions { get; }
        public Task<MediaFile> Task { get { return source.Task; } }

        public MediaFile Complete(string sourcePath)
        {
            if (Task.IsCompleted)
                throw new InvalidOperationException("The request is already answered.");
            if (!File.Exists(sourcePath))
                throw new FileNotFoundException("No such picture.", sourcePath);
            string folder, name;
            if (IsCamera)
            {
                folder = Path.Combine(MediaStorage.Root, CameraOptions.Directory ?? "");
                name = CameraOptions.Name ?? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg";
            }
            else
            {
                folder = Path.Combine(FileSystem.CacheDirectory, "temp");
                name = Path.GetFileName(sourcePath);
            }
            Directory.CreateDirectory(folder);
            var target = FreeName(folder, name);
            // The picture is copied byte for byte, so PhotoSize and CompressionQuality have no
            // effect here, unlike the plugin, which resizes and recompresses the photo.
            File.Copy(sourcePath, target);
            // SaveToAlbum only sets AlbumPath to the same private copy here, whereas the plugin
            // also saves the photo to the device's public gallery.
            var file = new MediaFile(target, null, null, IsCamera && CameraOptions.SaveToAlbum ? target : null);
            CrossMedia.Done(this);
            source.TrySetResult(file);
            return file;
        }

        public void Cancel()
        {
            CrossMedia.Done(this);
            source.TrySetResult(null);
        }

        static string FreeName(string folder, string name)
        {
            var target = Path.Combine(folder, name);
            var stem = Path.GetFileNameWithoutExtension(name);
            var ext = Path.GetExtension(name);
            for (var i = 1; File.Exists(target); i++)
                target = Path.Combine(folder, stem + "_" + i + ext);
            return target;
        }
    }

    public class MediaImplementation : IMedia
    {
        public bool IsCameraAvailable { get; set; } = true;
        public bool IsTakePhotoSupported { get; set; } = true;
        public bool IsPickPhotoSupported { get; set; } = true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable)
                throw new NotSupportedException("No camera available.");
            return CrossMedia.Open(new MediaRequest(options ?? new StoreCameraMediaOptions(), null));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return CrossMedia.Open(new MediaRequest(null, options ?? new PickMediaOptions()));
        }
    }

    public static class CrossMedia
    {
        static readonly object gate = new object();
        static MediaRequest pending;

        public static IMedia Current { get; set; } = new MediaImplementation();

        public static event Action<MediaRequest> Requested;

        public static MediaRequest PendingRequest
        {
            get { lock (gate) return pending; }
        }

        internal static Task<MediaFile> Open(MediaRequest request)
        {
            MediaRequest previous;
            lock (gate)
            {
                previous = pending;
                pending = request;
            }
            previous?.Cancel();
            Requested?.Invoke(request);
            return request.Task;
        }

        internal static void Done(MediaRequest request)
        {
            lock (gate)
                if (pending == request)
                    pending = null;
        }
    }
}
