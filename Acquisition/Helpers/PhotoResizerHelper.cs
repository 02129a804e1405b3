/*
 * Wraps platform image commands obtained from DependencyService. Analyse reports an image's
 * dimensions and size, and Resize produces resized bytes and can overwrite a file with them. Both
 * need an implementation of the command interface registered on the running platform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Wibci.LogicCommand;
using Wibci.Xamarin.Images;
using Xamarin.Forms;

namespace Acquisition.Helpers
{
    public static class PhotoResizerHelper
    {
        public static async Task<Dictionary<string,double>> Analyse(byte[] imageAsBytes){
            var commands = DependencyService.Get<IAnalyseImageCommand>();
            var result =await commands.ExecuteAsync(new AnalyseImageContext { Image = imageAsBytes });

            // Keys are "width", "height" and "size" (in KB). Any reported issue yields null
            // instead.
            if(result.IsValid(NotificationSeverity.NoIssue)){
                return new Dictionary<string, double>{
                    {
                        "width",result.Width
                    },
                    {
                        "height",result.Height
                    },
                    {
                        "size",result.SizeInKB
                    }
                };
            }
            return null;
        }
        public static async Task<byte[]> Resize(byte[] image,int height,int width,string filepath =null)
	    {
            var commands = DependencyService.Get<IResizeImageCommand>();
            var context = new ResizeImageContext { Height = height, Width = width, OriginalImage = image };       
            var result = await commands.ExecuteAsync(context);
            
            // On any issue the original bytes are returned and no file is written.
            if(result.IsValid(Wibci.LogicCommand.NotificationSeverity.NoIssue)){
                image = result.ResizedImage;
                if(filepath!=null){
                    var fileInfo = new FileInfo(filepath);
                    // Delete first because OpenWrite does not truncate, so writing shorter data
                    // over an existing file would leave its old tail. FileInfo.Delete does nothing
                    // when the file is absent.
                    fileInfo.Delete();
                    using (var stream = fileInfo.OpenWrite()) {
                        using (var reader = new MemoryStream(image)) {
                            reader.CopyTo(stream);
                        }

                    }                    
                }
            }
            return image;
		}
    }
}
