// Stand-in for the ZXing.Net.Mobile.Forms package (not served here): the QR scanner page and its
// options, on top of the served ZXing.Net (BarcodeFormat, Result). No camera: the host "scans".
//
// Host hook (on the ZXingScannerPage on screen):
//   bool RaiseScanResult(ZXing.Result result)      delivers a reading to OnScanResult; it is
//   bool RaiseScanResult(string text, BarcodeFormat format = QR_CODE)
//                                                  delivered (true) only while IsScanning, which
//                                                  the page's Appearing turns on and Disappearing
//                                                  off, and only in a format Options allow
//                                                  (any, when PossibleFormats is empty).
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        public ZXingScannerPage(MobileBarcodeScanningOptions options = null)
        {
            Options = options ?? new MobileBarcodeScanningOptions();
        }

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; }
        public bool IsScanning { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        public bool RaiseScanResult(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            return RaiseScanResult(new Result(text, null, null, format));
        }

        public bool RaiseScanResult(Result result)
        {
            var formats = Options.PossibleFormats;
            if (!IsScanning || result == null)
                return false;
            if (formats != null && formats.Count > 0 && !formats.Contains(result.BarcodeFormat))
                return false;
            OnScanResult?.Invoke(result);
            return true;
        }
    }
}
