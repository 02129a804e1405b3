// Stand-in for the Wibci.Xamarin.Images part of the Wibci packages (not served here): the image
// commands, doing the real work with SkiaSharp. AnalyseImageCommand reads the size of an encoded
// image; ResizeImageCommand scales it to the given size and encodes it as JPEG. An image that
// cannot be decoded (or a bad size) gives a result with an Error notification, so IsValid() is
// false. The host registers both with DependencyService, as the Android head does.
using System;
using System.Threading.Tasks;
using SkiaSharp;
using Wibci.LogicCommand;

namespace Wibci.Xamarin.Images
{
    public class AnalyseImageContext
    {
        public byte[] Image { get; set; }
    }

    public class AnalyseImageResult : CommandResult
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public double SizeInKB { get; set; }
    }

    public class ResizeImageContext
    {
        public byte[] OriginalImage { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class ResizeImageResult : CommandResult
    {
        public byte[] ResizedImage { get; set; }
    }

    public interface IAnalyseImageCommand : IAsyncLogicCommand<AnalyseImageContext, AnalyseImageResult> { }

    public interface IResizeImageCommand : IAsyncLogicCommand<ResizeImageContext, ResizeImageResult> { }

    public class AnalyseImageCommand : IAnalyseImageCommand
    {
        public Task<AnalyseImageResult> ExecuteAsync(AnalyseImageContext request)
        {
            return Task.Run(() =>
            {
                var result = new AnalyseImageResult();
                var bytes = request?.Image;
                if (bytes == null || bytes.Length == 0)
                {
                    result.Notification.Add("No image.");
                    return result;
                }
                using (var codec = SKCodec.Create(new SKMemoryStream(bytes)))
                {
                    if (codec == null)
                    {
                        result.Notification.Add("The image cannot be decoded.");
                        return result;
                    }
                    result.Width = codec.Info.Width;
                    result.Height = codec.Info.Height;
                    result.SizeInKB = bytes.Length / 1024.0;
                }
                return result;
            });
        }
    }

    public class ResizeImageCommand : IResizeImageCommand
    {
        public int Quality { get; set; } = 85;

        public Task<ResizeImageResult> ExecuteAsync(ResizeImageContext request)
        {
            return Task.Run(() =>
            {
                var result = new ResizeImageResult();
                if (request == null || request.Width <= 0 || request.Height <= 0)
                {
                    result.Notification.Add("No size to resize to.");
                    return result;
                }
                using (var codec = request.OriginalImage == null ? null : SKCodec.Create(new SKMemoryStream(request.OriginalImage)))
                using (var original = codec == null ? null : SKBitmap.Decode(codec))
                {
                    if (original == null)
                    {
                        result.Notification.Add("The image cannot be decoded.");
                        return result;
                    }
                    var info = new SKImageInfo(request.Width, request.Height, SKColorType.Rgba8888, SKAlphaType.Opaque);
                    using (var resized = original.Resize(info, SKFilterQuality.High))
                    using (var image = resized == null ? null : SKImage.FromBitmap(resized))
                    using (var data = image?.Encode(SKEncodedImageFormat.Jpeg, Quality))
                    {
                        if (data == null)
                            result.Notification.Add("The image cannot be resized.");
                        else
                            result.ResizedImage = data.ToArray();
                    }
                }
                return result;
            });
        }
    }
}
