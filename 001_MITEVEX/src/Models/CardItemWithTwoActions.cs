/*
 * Card variant that adds a left icon with its own color and command, plus a free-text Comment, on
 * top of everything CardItem holds.
 */
using MITEVEX.ViewModels;
using Xamarin.Forms;
using MITEVEX.Helpers;

namespace MITEVEX.Models
{
    public class CardItemWithTwoActions : CardItem
    {		
        #region Public members
        public string LeftIconSource { get; set; }
		public System.Windows.Input.ICommand LeftIconCommand { get; set; }
        private Color _leftIconColor;
        public Color LeftIconColor
        {
            get { return _leftIconColor; }
            set { SetValue(ref _leftIconColor, value, "LeftIconColor"); }
        }
		public string Comment { get; set; }
        #endregion

		public CardItemWithTwoActions(): base()
		{}

		/// <summary>
		/// Passes rightIconSource and navigation to the base in the base constructor's order, which
		/// differs from this constructor's parameter order.
		/// </summary>
		public CardItemWithTwoActions(string mainIconSource, string primaryField, string secondaryField, 
									  string tertiaryField, string rightIconSource, 
									  INavigation navigation, Color rightIconColor, string quaternaryField, 
                                      string leftIconSource, string leftIconColor="") : base(mainIconSource, primaryField, 
                                                                                       secondaryField, tertiaryField, 
                                                                                       navigation, rightIconSource, 
                                                                                       rightIconColor, quaternaryField)
        {
			this.LeftIconSource = leftIconSource;
			// An empty leftIconColor, the default, gives gray; any other text is parsed as a hex
			// color, for example "#E0E0E0".
			this.LeftIconColor = ("" == leftIconColor) ? Color.Gray : Color.FromHex(leftIconColor);
        }
    }
}
