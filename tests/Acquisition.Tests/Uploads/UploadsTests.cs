/*
 * Covers photos on the phone host: taken or imported, previewed with a type and category, resized,
 * uploaded, queued across a restart, listed on the Uploads page, and handled by the resize helper.
 * Tests make JPEGs in the data folder with SkiaSharp and hand them to the phone's "photo" command.
 * Because uploads and recognition finish later, tests poll the shared Store and the screen with
 * Until. The constructor clears the account and both document managers. Dispose waits for the
 * upload queue to empty, then restores the main user's server and token and quiets both document
 * managers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Acquisition.ApiStandIn;
using Acquisition.Helpers;
using Acquisition.Modules.Account;
using Acquisition.Modules.Documents;
using Acquisition.PhoneHost;
using Acquisition.Tests.Host;
using Acquisition.Tests.Server;
using Acquisition.Views;
using Ixriren.Api.CashManager;
using Ixriren.Common.Singleton;
using Plugin.LocalNotifications;
using SkiaSharp;
using Xunit;

namespace Acquisition.Tests.Uploads
{
    /// <summary>Photos taken or imported, previewed, uploaded, restarted and cleared.</summary>
    [Collection("server")]
    public sealed class UploadsTests : PhoneTest
    {
        public UploadsTests(ServerFixture fixture) : base(fixture)
        {
            // As in a new app process: no account, no document list held from other tests.
            AccountManager.Instance.LogOut();
            PurchasesDocumentManager.Reset();
            SalesDocumentManager.Reset();
        }

        public override void Dispose()
        {
            // An upload still running would reach the Store during the next test, so Dispose waits
            // until the queue is empty.
            Until(() => !UploadsManager.Instance.Data.Any());
            base.Dispose();
            // Tests change the token and the base URL, so this puts the main user's values back
            // before quieting.
            fixture.Use();
            // Both managers may still hold documents in recognition after these tests, so each is
            // given an empty search.
            Task.WaitAll(fixture.Quiet(PurchasesDocumentManager.Instance), fixture.Quiet(SalesDocumentManager.Instance));
        }

        /// <summary>
        /// The folder where the app keeps the photos it has taken or imported.
        /// </summary>
        string Taken => Path.Combine(data, "files", "Pictures", "Taken");

        /// <summary>A JPEG of that size in the data folder, named so.</summary>
        string Jpeg(string name, int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
            using (var canvas = new SKCanvas(bitmap))
            {
                // The drawing only gives the encoder something to compress; the tests check sizes
                // and names, never pixels.
                canvas.Clear(SKColors.White);
                canvas.DrawCircle(width / 2, height / 2, height / 3, new SKPaint { Color = SKColors.Red });
                var path = Path.Combine(data, name);
                File.WriteAllBytes(path, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80).ToArray());
                return path;
            }
        }

        /// <summary>
        /// Polls every 100 ms. The condition is checked before the timeout, so a condition that is
        /// already true never fails, and an expired wait fails with "timed out".
        /// </summary>
        static void Until(Func<bool> done, int seconds = 20)
        {
            for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(100))
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
        }

        DocRecord Uploaded(string name)
        {
            // Takes the last match, since short names such as "p.jpg" are reused by several tests
            // in the shared Store.
            lock (fixture.Store.Sync) return fixture.Store.Documents.LastOrDefault(d => d.OriginalName == name);
        }

        void Start()
        {
            // The session is written before Start, as SignedIn requires.
            fixture.SignedIn("Martin Bakery");
            phone.Start();
        }

        [Fact]
        public void TakenFromTheListIsResizedUploadedAndShownInTheHeldListProcessingThenProcessed()
        {
            var delay = fixture.Server.RecognitionDelay;
            // Two seconds keeps the Processing state on screen long enough to see, and the finally
            // restores the shared value.
            fixture.Server.RecognitionDelay = TimeSpan.FromSeconds(2);
            try
            {
                Start();
                phone.Run("menu");
                phone.Run("tap Purchases");
                phone.Run("tap plus");
                // At 3000 by 2400, the photo is large enough for the app to scale it down.
                var screen = phone.Run("photo " + Jpeg("big.jpg", 3000, 2400));
                // Opened from Purchases, the type picker defaults to Purchases and the categories
                // are shown.
                Assert.Contains("= Purchases (of: Purchases | Sales)", screen);
                Assert.Contains("(of: Fuel | Meals | Hotel | Supplies)", screen);
                // The app stores the photo under a file name of its own, read here from the
                // preview's model.
                var name = Path.GetFileName(((ImagePreviewViewModel)phone.CurrentPage.BindingContext).Photo.Path);
                phone.Run("tap Upload");
                Until(() => Uploaded(name) != null && phone.Screen.Contains("] " + name + " | Processing..."));
                // The long side goes from 3000 to 2048, a factor of about 0.683, so 2400 becomes
                // 1638. Both the uploaded image and the stored copy have that size.
                Assert.Equal(new SKSizeI(2048, 1638), SKBitmap.DecodeBounds(Uploaded(name).Images[1]).Size);
                Assert.Equal(new SKSizeI(2048, 1638), SKBitmap.DecodeBounds(Path.Combine(Taken, name)).Size);
                Assert.Equal("purchases", Uploaded(name).Kind);
                // After recognition, the row shows "OCR-" with the document's Id, and the row with
                // the file name is gone.
                Until(() => phone.Screen.Contains("OCR-" + Uploaded(name).Id) && !phone.Screen.Contains(name));
            }
            finally
            {
                fixture.Server.RecognitionDelay = delay;
            }
        }

        [Fact]
        public void ImportedWithACategoryAfterACancelledPick()
        {
            Start();
            phone.Run("menu");
            phone.Run("tap Import documents");
            // Cancelling the pick leaves the app on HomePage.
            phone.Run("cancel");
            Assert.IsType<HomePage>(phone.CurrentPage);
            phone.Run("menu");
            phone.Run("tap Uploads");
            phone.Run("tap gallery");
            var name = "import-" + Guid.NewGuid().ToString("N") + ".jpg";
            phone.Run("photo " + Jpeg(name, 800, 600));
            phone.Run("pick Choose a category Meals");
            // The type picker, which shows Purchases, is switched to Sales.
            phone.Run("pick Purchases Sales");
            phone.Run("tap Upload");
            Until(() => Uploaded(name) != null);
            // The server stores the chosen kind and category.
            Assert.Equal(("sales", "Meals"), (Uploaded(name).Kind, Uploaded(name).Category));
        }

        [Fact]
        public void PreviewWithoutCategoriesKeepsTheSalesTypeOfItsListOnRetake()
        {
            // With mobileCategory off for the user, the preview shows no categories; the finally
            // turns it back on.
            lock (fixture.Store.Sync) fixture.Store.User(ServerFixture.Email).Parameter["mobileCategory"] = false;
            try
            {
                Start();
                phone.Run("menu");
                phone.Run("tap Sales");
                phone.Run("tap plus");
                var first = phone.Run("photo " + Jpeg("a.jpg", 800, 600));
                phone.Run("tap Retake");
                var second = phone.Run("photo " + Jpeg("b.jpg", 800, 600));
                // Both previews, including the retake, keep the Sales type of the list they came
                // from.
                Assert.All(new[] { first, second }, s => Assert.Contains("= Sales (of: Purchases | Sales)", s));
                Assert.DoesNotContain("Fuel", first + second);
                // After the retake, both photos are still stored.
                Assert.Equal(2, Directory.GetFiles(Taken).Length);
            }
            finally
            {
                lock (fixture.Store.Sync) fixture.Store.User(ServerFixture.Email).Parameter["mobileCategory"] = true;
            }
        }

        [Fact]
        public void FailedUploadStaysQueuedAndIsSentAtTheNextStartFromTheClearedTempCopy()
        {
            Start();
            phone.Run("menu");
            phone.Run("tap Import documents");
            var name = "retry-" + Guid.NewGuid().ToString("N") + ".jpg";
            phone.Run("photo " + Jpeg(name, 800, 600));
            // The server never issued this token, so the upload fails.
            IxrirenApiParameters.UserAccessToken = "expired";
            phone.Run("tap Upload");
            // The failed upload leaves the manager, and the app returns to the Uploads page.
            Until(() => phone.CurrentPage is UploadsPage && !UploadsManager.Instance.Data.Any());
            Assert.Null(Uploaded(name));
            // The queue file on disk still lists the photo.
            Assert.Contains(name, File.ReadAllText(Path.Combine(data, "files", "Pictures", "queue.json")));

            phone.Dispose();
            // A new Phone on the same data folder acts as the app's next start.
            phone = new Phone(data, fixture.Server.BaseUrl);
            phone.Start();
            Until(() => Uploaded(name) != null);
            // The temporary copy the photo was sent from has been cleared.
            Assert.Empty(Directory.GetFiles(Path.Combine(data, "cache", "temp")));
            // The queue is then written back empty.
            Until(() => File.ReadAllText(Path.Combine(data, "files", "Pictures", "queue.json")) == "[]");
        }

        [Fact]
        public void UploadsPageReopensDeletesAndClearsStoredPhotos()
        {
            Start();
            // Both photos have the same name but different widths, and each is stored as its own
            // file.
            foreach (var size in new[] { 800, 1000 })
            {
                phone.Run("menu");
                phone.Run("tap Take a picture");
                phone.Run("photo " + Jpeg("p.jpg", size, 600));
            }
            // Sorting by ordinal order fixes which file is first and which is second.
            var files = Directory.GetFiles(Taken).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            phone.Run("menu");
            var screen = phone.Run("tap Uploads");
            // A row shows the name, today's date, the size in KB and a status.
            Assert.Contains($"{files[0]} | {DateTime.Now:dd/MM/yyyy} | ", screen);
            Assert.Contains(" KB | Status:", screen);

            // Choosing Upload on a held row reopens the preview on that stored photo.
            phone.Run($"hold {files[0]} Upload");
            Until(() => (phone.CurrentPage.BindingContext as ImagePreviewViewModel)?.Photo.Path == Path.Combine(Taken, files[0]));
            phone.Run("menu");
            phone.Run("tap Uploads");
            phone.Run($"hold {files[0]} Delete");
            // Answering no keeps the file; the second hold, answered yes, deletes it.
            phone.Run("no");
            phone.Run($"hold {files[0]} Delete");
            screen = phone.Run("yes");
            Assert.DoesNotContain(files[0], screen);
            Assert.Equal(new[] { files[1] }, Directory.GetFiles(Taken).Select(Path.GetFileName));
            // Clear empties both the list and the folder.
            Assert.DoesNotContain("[Row", phone.Run("tap Clear"));
            Assert.Empty(Directory.GetFiles(Taken));
        }

        [Fact]
        public void SleepWithAPendingUploadNotifiesAndResumeCancels()
        {
            Start();
            phone.Run("menu");
            phone.Run("tap Take a picture");
            phone.Run("photo " + Jpeg("p.jpg", 800, 600));
            // Port 0 takes a free port. The listener accepts connections but never answers, so the
            // upload stays in Uploading.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // Only the base URL changes here; the finally restores it and stops the listener.
            ApplicationParameters.BaseCashManagerApiUrl = "http://" + silent.LocalEndpoint + "/";
            try
            {
                phone.Timeout = TimeSpan.FromSeconds(1);
                phone.Run("tap Upload");
                Until(() => phone.Screen.Contains("| Uploading"));
                phone.Run("sleep");
                // Sleeping while an upload is pending posts notification 1, titled PendingUploads.
                Assert.Contains(CrossLocalNotifications.Notifications, n => n.Id == 1 && n.Title == Resources.Resources.PendingUploads);
                phone.Run("resume");
                // Resuming removes the notification.
                Assert.DoesNotContain(CrossLocalNotifications.Notifications, n => n.Id == 1);
                Thread.Sleep(1500); // OnResume's delayed restart, which skips the pending upload
            }
            finally
            {
                ApplicationParameters.BaseCashManagerApiUrl = fixture.Server.BaseUrl;
                silent.Stop();
            }
        }

        [Fact]
        public void AnalyseAndResizeARealImageOrLeaveAnUnreadableOne()
        {
            phone.Start();
            var path = Jpeg("r.jpg", 1200, 900);
            var bytes = File.ReadAllBytes(path);
            var size = PhotoResizerHelper.Analyse(bytes).Result;
            // Analyse returns the width, the height and the size in KB, which is the byte count
            // divided by 1024.
            Assert.Equal((1200.0, 900.0, bytes.Length / 1024.0), (size["width"], size["height"], size["size"]));
            // With the arguments 300 and 400, the 1200 by 900 image comes out 400 by 300, and the
            // result is also written to path.
            var resized = PhotoResizerHelper.Resize(bytes, 300, 400, path).Result;
            Assert.Equal(resized, File.ReadAllBytes(path));
            Assert.Equal(new SKSizeI(400, 300), SKBitmap.DecodeBounds(resized).Size);

            var junk = new byte[] { 1, 2, 3 };
            // For bytes that are not an image, Analyse returns null, and Resize returns the very
            // same array and writes no file.
            Assert.Null(PhotoResizerHelper.Analyse(junk).Result);
            Assert.Same(junk, PhotoResizerHelper.Resize(junk, 30, 40, path + ".x").Result);
            Assert.False(File.Exists(path + ".x"));
        }
    }
}
