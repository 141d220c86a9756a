/*
 * Holds the texts, icons and commands of one card as plain auto-properties with no change
 * notification, so values changed after the item is bound are not pushed to the view.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MITEVEX.Views.Components
{
    /// <summary>
    /// Item of a FourLinesWithActionsCardItem cell: four lines of text and two optional action
    /// icons, each shown only when its icon source is set.
    /// </summary>
    public class FourLinesWithActionsCardItemModel
    {
        public string PrimaryText { get; set; }
        public string SecondaryText { get; set; }
        public string TertiaryText { get; set; }
        public string QuaternaryTextLeft { get; set; }
        public string QuaternaryTextRightUp { get; set; }
        public string QuaternaryTextRightDown { get; set; }
        public string LeftIconSource { get; set; }
        public Color LeftIconColor { get; set; }
        public ICommand LeftIconCommand { get; set; }
        public string RightIconSource { get; set; }
        public Color RightIconColor { get; set; }
        public ICommand RightIconCommand { get; set; }
        /// <summary>
        /// Derived from the source: a null or empty source hides the icon, so the constructor's
        /// empty strings start both icons hidden.
        /// </summary>
        public bool ShowLeftIcon => !string.IsNullOrEmpty(LeftIconSource);
        public bool ShowRightIcon => !string.IsNullOrEmpty(RightIconSource);
        /// <summary>
        /// Untyped back reference to whatever object the card was built from.
        /// </summary>
        public object Model { get; set; }

        public FourLinesWithActionsCardItemModel()
        {
            LeftIconColor = Color.Black;
            RightIconColor = Color.Black;
            LeftIconSource = "";
            RightIconSource = "";
        }
    }
}
