// Stand-in for the device part of the Xamarin.Essentials package (served, but its netstandard
// build throws NotImplementedInReferenceAssemblyException for these): the members the app calls.
//
// Host hooks:
//   Connectivity.NetworkAccess { get; set; }   set it to switch the network. Default Internet.
//   FileSystem.Root { get; set; }               the app's storage; AppDataDirectory = Root/files,
//                                              CacheDirectory = Root/cache (created on use).
//                                              Default <temp>/Acquisition.
//   Permissions.SetStatus(status)               the status of every permission (default Granted);
//   Permissions.SetStatus<T>(status)            the status of one (e.g. Permissions.Camera);
//   Permissions.Requested                       raised when the app asks (RequestAsync) before the
//                                              status is read, so the host may answer by SetStatus.
//   AppInfo.VersionString { get; set; }         default "1.0".
//   Browser.Opened                              raised with each address opened; LastUri keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class FileSystem
    {
        public static string Root { get; set; } = Path.Combine(Path.GetTempPath(), "Acquisition");

        public static string AppDataDirectory { get { return Folder("files"); } }

        public static string CacheDirectory { get { return Folder("cache"); } }

        static string Folder(string name)
        {
            var path = Path.Combine(Root, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        static readonly Dictionary<Type, PermissionStatus> statuses = new Dictionary<Type, PermissionStatus>();
        static PermissionStatus all = PermissionStatus.Granted;

        public static event Action<BasePermission> Requested;

        public static void SetStatus(PermissionStatus status)
        {
            lock (statuses) { all = status; statuses.Clear(); }
        }

        public static void SetStatus<T>(PermissionStatus status) where T : BasePermission
        {
            lock (statuses) statuses[typeof(T)] = status;
        }

        public static PermissionStatus GetStatus(Type permission)
        {
            lock (statuses) return statuses.TryGetValue(permission, out var s) ? s : all;
        }

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(GetStatus(GetType()));
            }

            public virtual Task<PermissionStatus> RequestAsync()
            {
                Requested?.Invoke(this);
                return CheckStatusAsync();
            }
        }

        public class Camera : BasePermission { }
    }

    public static class AppInfo
    {
        public static string VersionString { get; set; } = "1.0";
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static event Action<string> Opened;
        public static string LastUri { get; private set; }

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred)
        {
            LastUri = uri;
            Opened?.Invoke(uri);
            return Task.FromResult(true);
        }
    }
}
