/*
 * Holds the values for one card row: a coloured left icon with text beneath it, three stacked text
 * lines, three right-side texts, a right icon and any model object.
 */
using Plugin.Iconize;
using Xamarin.Forms;

namespace MITEVEX.Views.Components
{
    public class ThreeLinesWithLeftIconCardItemModel
    {
        public string LeftIconSource { get; set; }
        public Color LeftIconColor { get; set; }
        public string UnderIconText { get; set; }
        public string PrimaryText { get; set; }
        public string SecondaryText { get; set; }
        public string TertiaryText { get; set; }
        public string QuaternaryTextRightUp { get; set; }
        public string QuaternaryTextRight { get; set; }
        public string QuaternaryTextRightDown { get; set; }
        public string RightIconSource { get; set; }
        public object Model { get; set; }

        /// <summary>
        /// Gives a black icon colour and empty icon sources; every text property stays null until
        /// it is set.
        /// </summary>
        public ThreeLinesWithLeftIconCardItemModel()
        {
            LeftIconColor = Color.Black;
            LeftIconSource = "";
            RightIconSource = "";
        }
    }
}
