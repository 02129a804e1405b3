/*
 * Holds the image string a zoom view binds to, set once at construction.
 */
using Xamarin.Forms;

namespace Acquisition
{
    public class ZoomImageViewModel
    {
        public string Image { get; set; }
        public ZoomImageViewModel(string image)
        {
            Image = image;
        }

    }
}
