/*
 * Routing effect resolved through the id "Effects.NoPaddingEntryEffect".
 */
using Xamarin.Forms;

namespace Acquisition.Effects
{
    public class NoPaddingEntryEffect : RoutingEffect
    {
        public NoPaddingEntryEffect() : base("Effects.NoPaddingEntryEffect")
        {
        }
    }
}
