/*
 * Drives the preview of a taken or picked photo. The constructor sets the type picker from the
 * type passed in and starts loading categories. Retake captures again with the chosen type. Upload
 * reads the file, shrinks it when its longest side exceeds MaxSide, queues it with the uploads
 * manager and shows the uploads list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acquisition.Helpers;
using Acquisition.Modules.Account;
using Acquisition.Modules.Documents;
using Acquisition.Modules.Documents.Models;
using Acr.UserDialogs;
using Ixriren.Api.CashManager.Documents.WebServices;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Acquisition
{
    /// <summary>
    /// Preview of a photo before it is sent: its type (purchases or sales), and a category when
    /// the account asks for one. Upload shrinks a large photo and hands it to the uploads manager.
    /// </summary>
    public class ImagePreviewViewModel : BaseViewModel
    {
        /// <summary>
        /// Longest side, in pixels, a photo keeps when it is sent.
        /// </summary>
        const int MaxSide = 2048;

        public class CategoryItem
        {
            public string Category { get; set; }
        }

        public MediaFile Photo { get; set; }
        public List<string> Types { get; set; }
        public int TypeIndex { get; set; }
        public ObservableRangeCollection<CategoryItem> Categories { get; set; }
        public CategoryItem SelectedCategory { get; set; }
        public ICommand RetakeCommand { get; }
        public ICommand UploadCommand { get; }

        public ImagePreviewViewModel(MediaFile photo, string type = null)
        {
            Photo = photo;
            Title = Resources.Resources.ImagePreview;
            Types = new List<string> { Resources.Resources.Purchases, Resources.Resources.Sales };
            // Any type other than DocumentApi.TypeSales, null included, selects purchases (index
            // 0). SelectedType maps the index back the same way.
            TypeIndex = type == DocumentApi.TypeSales ? 1 : 0;
            Categories = new ObservableRangeCollection<CategoryItem>();

            RetakeCommand = new Command(() => App.CapturePhoto(SelectedType));
            UploadCommand = new Command(async () => await Upload());

            LoadCategories();
        }

        string SelectedType
        {
            get { return TypeIndex == 1 ? DocumentApi.TypeSales : DocumentApi.TypePurchases; }
        }

        /// <summary>
        /// Categories are shown only when the account's mobileCategory is on; they come as one
        /// string separated by semicolons.
        /// </summary>
        async void LoadCategories()
        {
            // The account is loaded first when it is not loaded yet, since the category switch
            // lives in its parameters.
            if (AccountManager.Instance.UserAccount == null)
                await AccountManager.Instance.LoadCashManagerUserAccount();

            var parameter = AccountManager.Instance.UserAccount?.Parameter;
            if (parameter == null || !parameter.MobileCategory)
                return;

            // Empty pieces are dropped and the rest trimmed, so "Food; Travel;" gives "Food" and
            // "Travel". A null Categories string gives no items.
            Categories.AddRange((parameter.Categories ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(c => new CategoryItem { Category = c.Trim() }));
            // IsVisible turns on only when the account uses categories and the list has been
            // filled.
            IsVisible = true;
        }

        async Task Upload()
        {
            UserDialogs.Instance.ShowLoading(Resources.Resources.Loading);
            var bytes = File.ReadAllBytes(Photo.Path);

            var size = await PhotoResizerHelper.Analyse(bytes);
            // Analyse may return null, in which case the photo is sent as read.
            if (size != null && Math.Max(size["width"], size["height"]) > MaxSide)
            {
                var ratio = MaxSide / Math.Max(size["width"], size["height"]);
                // The height is passed before the width in this call.
                bytes = await PhotoResizerHelper.Resize(bytes, (int)(size["height"] * ratio), (int)(size["width"] * ratio), Photo.Path);
            }
            UserDialogs.Instance.HideLoading();

            // FilePath is the key the upload queue uses to match entries, so it must stay the
            // photo's path on disk. Category is "" when none is chosen.
            UploadsManager.Instance.AddNewFile(new UploadFile
            {
                Filename = Path.GetFileName(Photo.Path),
                FilePath = Photo.Path,
                Bytes = bytes,
                Size = Utilities.SizeSuffix(bytes.Length, 1),
                Type = SelectedType,
                Category = SelectedCategory?.Category ?? "",
                Date = DateTime.Now
            });

            // This moves to the uploads list; the sending itself is left to UploadsManager.
            MenuViewModel.ShowUploads();
        }
    }
}
