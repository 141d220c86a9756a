/*
 * Selectable list row with four text lines and an arbitrary Model object that links the row to the
 * data it shows; only IsSelected goes through the base SetValue, the text lines and Model are
 * plain properties.
 */
using MITEVEX.ViewModels;

namespace MITEVEX.Models
{
    public class CheckableCardItem : BaseViewModel
    {
        #region Public members
		private bool _isSelected;
		public bool IsSelected
		{
			get { return _isSelected; }
			set { SetValue(ref _isSelected, value, "IsSelected"); }
		}
		public string PrimaryText { get; set; }
        public string SecondaryText { get; set; }
        public string TertiaryText { get; set; }
        public string QuaternaryText { get; set; }
        public object Model { get; set; }
        #endregion

		public CheckableCardItem()
		{
            
		}

		/// <summary>
		/// isSelected defaults to false and model to null, so rows built without them start
		/// unchecked and with no linked object.
		/// </summary>
		public CheckableCardItem(string primaryText, string secondaryText, string tertiaryText, string quaternaryText, bool isSelected = false, object model = null)
        {
			this.IsSelected = isSelected;
            this.PrimaryText = primaryText;
            this.SecondaryText = secondaryText;
            this.TertiaryText = tertiaryText;
            this.QuaternaryText = quaternaryText;
            this.Model = model;
        }
    }
}
