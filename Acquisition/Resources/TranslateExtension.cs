using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Resources
{
    /// <summary>
    /// Gives the text of a resource key in the current culture: {rs:Translate Key} or
    /// {rs:Translate Text=Key}; an unknown key shows as itself.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            return Resources.ResourceManager.GetString(Text, Resources.Culture) ?? Text;
        }
    }
}
