/*
 * Fixed content for one status row in a popup: icon, icon color, label and value, all plain
 * properties set once by the constructor, none through SetValue.
 */
using MITEVEX.ViewModels;
using Xamarin.Forms;

namespace MITEVEX.Models
{
    public class PopupStatusContentModel: BaseViewModel
    {
        #region Public members
		public string IconSource { get; set; }
        public Color IconColor { get; set; }
		public string Label {get; set;}
		public string Field {get; set;}
        #endregion

		public PopupStatusContentModel (string iconSource, Color iconColor, string label, string field)
        {
			this.IconSource = iconSource;
			this.IconColor = iconColor;
            this.Label = label;
			this.Field = field;
        }
    }
}
