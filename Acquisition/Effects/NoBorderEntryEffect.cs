/*
 * Routing effect resolved through the id "Effects.NoBorderEntryEffect".
 */
using Xamarin.Forms;

namespace Acquisition.Effects
{
    public class NoBorderEntryEffect : RoutingEffect
    {
        public NoBorderEntryEffect() : base("Effects.NoBorderEntryEffect")
        {
        }
    }
}
