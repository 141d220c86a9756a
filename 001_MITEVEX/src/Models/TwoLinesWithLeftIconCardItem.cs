/*
 * List row with a left status icon and up to five text lines, where the constructor's isValidate
 * flag chooses between a validated and a rejected look. Icon, icon color and the fifth line's
 * visibility go through SetValue; the text lines are plain properties.
 */
using MITEVEX.Services;
using MITEVEX.ViewModels;
using Xamarin.Forms;

namespace MITEVEX.Models
{
    public class TwoLinesWithLeftIconCardItem : BaseViewModel
    {
        #region Public members
        private string _iconSource;
        public string IconSource
        {
            get { return _iconSource; }
            set { SetValue(ref _iconSource, value, "IconSource"); }
        }

        private Color _iconColor;
        public Color IconColor
        {
            get { return _iconColor; }
            set { SetValue(ref _iconColor, value, "IconColor"); }
        }

        public string PrimaryText { get; set; }
        public string SecondaryText { get; set; }
        public string TertiaryText { get; set; }
        public string QuaternaryText { get; set; }

        private bool _isQuinaryTextVisible;
        public bool IsQuinaryTextVisible {
            get { return _isQuinaryTextVisible; }
            set { SetValue(ref _isQuinaryTextVisible, value, "IsQuinaryTextVisible"); }
        }
        public string QuinaryText { get; set; }
        #endregion

        public TwoLinesWithLeftIconCardItem()
        {
            
        }

        /// <summary>
        /// quinaryText defaults to empty, and the fifth line is made visible only in the rejected
        /// branch.
        /// </summary>
        public TwoLinesWithLeftIconCardItem(string primaryText, string secondaryText, string tertiaryText, string quaternaryText, bool isValidate, string quinaryText="")
        {
            this.PrimaryText = primaryText;
            this.SecondaryText = secondaryText;
            this.TertiaryText = tertiaryText;
            this.QuaternaryText = quaternaryText;
            this.QuinaryText = quinaryText;
            // Validated: check icon colored from AppColorService's "valid" entry, fifth line stays
            // hidden. Otherwise: cancel icon in a fixed hex color, with the fifth line shown.
            if(isValidate)
            {
                this.IconSource = "md-check-circle";
                this.IconColor = AppColorService.Get("valid");
            }
            else {
                this.IconSource ="md-cancel";
                this.IconColor = Color.FromHex("#D50000");
                this.IsQuinaryTextVisible = true;
            }
        }
    }
}
