/*
 * Routing effect resolved through the id "Effects.ClearEntryEffect".
 */
using Xamarin.Forms;

namespace Acquisition.Effects
{
    public class ClearEntryEffect : RoutingEffect
    {
        public ClearEntryEffect() : base("Effects.ClearEntryEffect")
        {
        }
    }
}
