/*
 * Routing effect resolved by "Effects.DatePickerEntryEffect", exposing a FontSize that is 15
 * unless set.
 */
using Xamarin.Forms;

namespace Acquisition.Effects
{
    public class DatePickerEntryEffect : RoutingEffect
    {
        public float FontSize { get; set; }
        public DatePickerEntryEffect(): base("Effects.DatePickerEntryEffect")
        {
            FontSize = 15;
        }
    }
}
