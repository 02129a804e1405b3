/*
 * Builds the uploads list by merging the upload manager's queued files with JPEG files found in
 * the storage folder, and rebuilds it whenever the manager reports a completed, added or failed
 * upload. The constructor subscribes to those events before the first load. Commands open the
 * camera or photo import, preview a file, delete one file from disk, list and queue, or delete
 * every JPEG in the taken-photos folder. When a completed upload leaves the queue empty, the
 * purchases or sales list is cleared and then shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.IO;
using Acquisition.Modules.Documents;
using Acquisition.Modules.Documents.Models;
using Acquisition.Resources;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Essentials;
using Acquisition.Helpers;
using Ixriren.Api.CashManager.Documents.WebServices;

namespace Acquisition
{
    public class UploadsViewModel : BaseViewModel
    {
        public ObservableRangeCollection<UploadFile> Items { get; set; }
        public UploadsManager Mgr { get; internal set; }

        public ICommand LoadItemsCommand { get; set; }
        public ICommand LoadMoreItemsCommand { get; set; }
        public ICommand RemoveAllCommand { get; set; }
        public ICommand UploadCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand CameraCommand { get; }
        public ICommand ImportCommand { get; }

        public UploadsViewModel()
        {
            Items = new ObservableRangeCollection<UploadFile>();
            Mgr = UploadsManager.Instance;
            // AddHandlers unsubscribes first, so calling it again never attaches a handler twice.
            AddHandlers();
            LoadFolderContent();

            RemoveAllCommand = new Command(DeleteAll);
            CameraCommand = new Command(StartCamera);
            ImportCommand = new Command(ImportPhoto);

            DeleteCommand = new Command(async p => await Delete((UploadFile)p));
            UploadCommand = new Command(p => Upload((UploadFile)p));
        }

        async void Upload(UploadFile p)
        {
            // The preview opens after a 400 ms pause. The continuation is not guaranteed to run on
            // the UI thread, so the page is shown through BeginInvokeOnMainThread.
            await Task.Delay(400).ContinueWith(r =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.ShowImagePreview(new Plugin.Media.Abstractions.MediaFile(p.FilePath, null, null, null), null);
                });
            });
        }

        async Task Delete(UploadFile p)
        {
            // Confirm single file deletion
            var isDelete = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(string.Format(Resources.Resources.InvoicePageConfirmDelete, p.Filename), null, Resources.Resources.Yes, Resources.Resources.Cancel);
            if (isDelete)
            {
                // Delete file
                var fi = new FileInfo(p.FilePath);
                // FileInfo.Delete does not throw when the file is already gone, so the list and
                // queue are still cleaned up afterwards.
                fi.Delete();

                var list = new List<UploadFile> { p };
                Items.RemoveRange(list);

                // Delete from queue
                var itemToDelete = Mgr.Data.FirstOrDefault(d => d.FilePath == p.FilePath);
                if (itemToDelete != null)
                {
                    Mgr.Data.Remove(itemToDelete);
                }
            }

        }

        void ImportPhoto()
        {
           App.ImportPhoto(null);
        }

        void StartCamera()
        {
            App.CapturePhoto(null);
        }

        void Mgr_DidCompletedFileUpload(object sender, UploadFile e)
        {
            // Any upload event ends the busy state and reloads the list, so finished or failed
            // files move out of the queue portion.
            IsBusy = false;
            LoadFolderContent();
            // if no more document to upload
            if (!Mgr.Data.Any())
            {
                // open the invoice page; its list loads only when empty, so the held data is
                // dropped to show the new document
                if (e.Type == DocumentApi.TypePurchases)
                {
                    PurchasesDocumentManager.Instance.Data.Clear();
                    MenuViewModel.ShowPurchases();
                }
                else
                {
                    SalesDocumentManager.Instance.Data.Clear();
                    MenuViewModel.ShowSales();
                }
            }
        }

        void Mgr_DidAddNewFile(object sender, UploadFile e)
        {
            IsBusy = false;
            LoadFolderContent();
        }

        void Mgr_DidFailedFileUpload(object sender, UploadFile e)
        {
            IsBusy = false;
            LoadFolderContent();
        }

        public void AddHandlers()
        {
            RemoveHandlers();
            Mgr.DidCompletedFileUpload += Mgr_DidCompletedFileUpload;
            Mgr.DidAddNewFile += Mgr_DidAddNewFile;
            Mgr.DidFailedFileUpload += Mgr_DidFailedFileUpload;
        }

        public void RemoveHandlers()
        {
            Mgr.DidCompletedFileUpload -= Mgr_DidCompletedFileUpload;
            Mgr.DidAddNewFile -= Mgr_DidAddNewFile;
            Mgr.DidFailedFileUpload -= Mgr_DidFailedFileUpload;
        }

        void DeleteAll()
        {
            // This looks in Pictures/Taken first and falls back to Taken. If neither exists, it
            // returns without touching the list.
            var storageD = new DirectoryInfo(Path.Combine(FileSystem.AppDataDirectory, "Pictures", "Taken"));
            if (!storageD.Exists)
            {
                storageD = new DirectoryInfo(Path.Combine(FileSystem.AppDataDirectory, "Taken"));
            }
            if (!storageD.Exists)
                return;
            var images = storageD.GetFiles("*.jpg");
            foreach (var fi in images)
            {
                fi.Delete();
            }
            // The list is rebuilt from the queue alone, so queued entries stay visible while no
            // disk files are re-added.
            Items.Clear();
            Items.AddRange(Mgr.Data);
        }

        void LoadFolderContent()
        {
            // Queued items come first, then disk files not already listed, marked as uploaded. For
            // example, if the queue holds a.jpg and the folder has a.jpg and b.jpg, the result is
            // the queued a.jpg followed by b.jpg.
            Items.Clear();
            Items.AddRange(Mgr.Data);
            var storageD = PhotoManagerHelper.GetStorageFolder();
            var storageFiles = storageD.GetFiles("*.jpg", SearchOption.AllDirectories);
            var files = new List<UploadFile>();
            // Sorting by name descending puts c.jpg before b.jpg before a.jpg.
            foreach (var file in storageFiles.OrderByDescending(f => f.Name))
            {
                // Duplicates are detected by file name only. Because the search covers all
                // subfolders, two files with the same name in different folders produce one entry.
                var exists = Items.Any(d => d.Filename == file.Name);
                if (!exists)
                {
                    files.Add(new UploadFile { Filename = file.Name, FilePath = file.FullName, IsUploaded = true, Size = Utilities.SizeSuffix(file.Length, 1), Date = file.CreationTime });
                }
            }
            Items.AddRange(files);
        }
    }
}
