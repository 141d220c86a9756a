/*
 * Bindable card model for list rows: up to four text fields, a main icon that is either an icon
 * key or an image URL, a right-hand icon with its color and command, and a free-form ExtraData
 * dictionary. The colors and icon sources go through the base SetValue with their own property
 * name, while the text fields, MainIconColor, the commands and Navigation are plain
 * auto-properties. The MainIconSource and ImageUrl setters share the IconIsImage flag, so
 * whichever of the two is assigned last decides how the icon is shown. Copy builds a new card from
 * the parameterless constructor and carries over the display values.
 */
using System.Collections.Generic;
using MITEVEX.ViewModels;
using Xamarin.Forms;

namespace MITEVEX.Models
{
    public class CardItem : BaseViewModel
    {
		public CardItem()
		{
			// ExtraData starts as an empty dictionary so callers can Add or call ContainsKey
			// without a null check; assigning ImageUrl on the next line also leaves IconIsImage
			// true for a card built this way.
			ExtraData = new Dictionary<string, object>();
            ImageUrl = string.Empty;
        }

		/// <summary>
		/// Assigns MainIconSource, so IconIsImage ends false and ImageUrl stays null; the white
		/// background is set here but not by the parameterless constructor.
		/// </summary>
		public CardItem(string mainIconSource, string primaryField, string secondaryField, string tertiaryField,
			INavigation navigation, string rightIconSource, Color rightIconColor, string quaternaryField = "")
		{
            MainIconSource = mainIconSource;
            PrimaryField = primaryField;
            SecondaryField = secondaryField;
            TertiaryField = tertiaryField;
            Navigation = navigation;
            RightIconSource = rightIconSource;
            RightIconColor = rightIconColor;
            QuaternaryField = quaternaryField;

            BackgroundColor = Color.White;
            ExtraData = new Dictionary<string, object>();
        }

        public const string ConstructorKey = "Constructeur";
        public const string ReferenceConstructorKey = "ReferenceConstructeur";

        #region Public members
        public Color MainIconColor { get; set; }

        private Color _rightIconColor;
        public Color RightIconColor
        { 
            get { return _rightIconColor; } 
            set { SetValue(ref _rightIconColor, value, "RightIconColor"); }
            }

        private Color _tertiaryFieldTextColor;
        public Color TertiaryFieldTextColor
        { 
            get { return _tertiaryFieldTextColor; } 
            set { SetValue(ref _tertiaryFieldTextColor, value, "TertiaryFieldTextColor"); }
        }

        private Color _backgroundColor;
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { SetValue(ref _backgroundColor, value, "BackgroundColor"); }
        }

        private string _mainIconSource;
        public string MainIconSource
        {
            get { return _mainIconSource; }
            set
            {
                // Cleared before the new value is stored, so setting MainIconSource after ImageUrl
                // switches the card back to an icon key.
                IconIsImage = false;
                SetValue(ref _mainIconSource, value, "MainIconSource");
            }
        }

        private bool _iconIsImage;
        public bool IconIsImage
        {
            get
            {
                return _iconIsImage;
            }
            set
            {
                SetValue(ref _iconIsImage, value, "IconIsImage");
            }
        }
        private string _imageUrl;
        public string ImageUrl
        {
            get
            {
                return _imageUrl;
            }
            set
            {
                // Mirror of MainIconSource: any assignment, even an empty string, marks the icon
                // as an image.
                IconIsImage = true;
                SetValue(ref _imageUrl, value, "ImageUrl");
            }
        }

        private string _rightIconSource;
        public string RightIconSource
        { 
            get { return _rightIconSource; } 
            set { SetValue(ref _rightIconSource, value, "RightIconSource"); }
        }

        public string PrimaryField { get; set; }
        public string SecondaryField { get; set; }
        public string TertiaryField { get; set; }
        public string QuaternaryField { get; set; }
        public Dictionary<string, object> ExtraData { get; set; }

        public System.Windows.Input.ICommand MainIconCommand { get; set; }
        public System.Windows.Input.ICommand RightIconCommand { get; set; }
        public INavigation Navigation { get; set; }

        #endregion

        public CardItem Copy()
        {
            // Starts from the parameterless constructor, so IconIsImage is first true; assigning
            // MainIconSource on the next line turns it back to false.
            var ret = new CardItem();
            ret.MainIconSource = MainIconSource;
            ret.PrimaryField = PrimaryField;
            ret.SecondaryField = SecondaryField;
            ret.TertiaryField = TertiaryField;
            ret.TertiaryFieldTextColor = TertiaryFieldTextColor;
            ret.RightIconSource = RightIconSource;
            ret.RightIconColor = RightIconColor;
            ret.QuaternaryField = QuaternaryField;
            ret.BackgroundColor = BackgroundColor;
            ret.MainIconColor = MainIconColor;
            // Assigns the same dictionary reference, so keys added on the copy also appear in the
            // original's ExtraData. ImageUrl, IconIsImage, both commands and Navigation are not
            // carried over.
            ret.ExtraData = ExtraData;
            return ret;
        }
    }
}
