/*
 * Inventory record for one instrument, stored in SQLite and converted to and from CardItem rows.
 * FromCardItem reads the card's text fields and turns its localized status label into one of four
 * stored status codes, and ToCardItem goes the other way, with SetStatusElement choosing the icon,
 * color and label for each code. Field placement is fixed: designation in PrimaryField, model in
 * SecondaryField, marking in TertiaryField and status in QuaternaryField, with the state kept
 * under the Etat key of ExtraData.
 */
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Helpers;
using SQLite.Net.Attributes;
using Xamarin.Forms;
using MITEVEX.Services;

namespace MITEVEX.Models
{
    public class InstrumentsInventory
    {
        #region Constant Fields
        public const string NoneStatus = "none";
        public const string Expected = "expected";
        public const string UnexpectedAndInBound = "unexpected_and_in_bound";
        public const string UnexpectedAndOutOfBound = "unexpected_and_out_of_bound";

        public const string EtatKey = "Etat";
        
        public const string ValidIconKey = "md-check-circle";
        public const string UnverifiedIconKey = "md-radio-button-unchecked";
        public const string WarningIconKey = "md-report-problem";
        public const string RemoveItemIconKey = "md-close";
        #endregion

        #region Public members        
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Marquage { get; set; }
        public string Model { get; set; }
        public string Designation { get; set; }
        public string Etat { get; set; }
        public string VerifiedStatus { get; set; }
        public string UserLogin { get; set; }
        #endregion  

        /// <summary>
        /// Relies on card.ExtraData being non-null, which both CardItem constructors ensure.
        /// </summary>
        public static InstrumentsInventory FromCardItem(CardItem card, string userLogin) {
          
            // A missing Etat entry gives an empty string; a present one is cast to string and
            // throws InvalidCastException if it holds another type.
            var instrumentInventory = new InstrumentsInventory{
                Designation = card.PrimaryField,
                Marquage = card.TertiaryField,
                Model = card.SecondaryField,
                VerifiedStatus = card.QuaternaryField,
                UserLogin = userLogin,
                Etat = card.ExtraData.ContainsKey("Etat") ? (string)card.ExtraData[EtatKey] : ""
            };

            // Maps the displayed label back to a stored code; for example a card showing
            // INVENTORY_STATE_UNEXPECTED is saved as "unexpected_and_in_bound", and a label
            // matching none of the three becomes "none".
            if (card.QuaternaryField == AppResources.INVENTORY_STATE_VALIDATED)
            {
                instrumentInventory.VerifiedStatus = Expected;
            }
            else if (card.QuaternaryField == AppResources.INVENTORY_STATE_UNEXPECTED)
            {
                instrumentInventory.VerifiedStatus = UnexpectedAndInBound;
            }
            else if (card.QuaternaryField == AppResources.INVENTORY_STATE_OUT_OF_BOUND)
            {
                instrumentInventory.VerifiedStatus = UnexpectedAndOutOfBound;
            }
            else 
            {
                instrumentInventory.VerifiedStatus = NoneStatus;
            }

			return instrumentInventory;
        }

        public static CardItem ToCardItem(InstrumentsInventory instrumentsInventory)
        {
            var element = new CardItem();

            element.PrimaryField = instrumentsInventory.Designation;
            element.TertiaryField = instrumentsInventory.Marquage;
            element.SecondaryField = instrumentsInventory.Model;
            // Add on the fresh card's empty dictionary, so the key cannot already be present here.
            element.ExtraData.Add(EtatKey, instrumentsInventory.Etat);
            SetStatusElement(instrumentsInventory.VerifiedStatus, element);

            return element;
        }

        /// <summary>
        /// Every status gets the same light gray remove icon on the right; the switch then sets the
        /// main icon, its color and the label text.
        /// </summary>
        public static void SetStatusElement(string verifiedStatus, CardItem card)
        {
            card.RightIconSource = InstrumentsInventory.RemoveItemIconKey;
            card.RightIconColor = Color.FromHex("#E0E0E0");
            card.IconIsImage = true;

            switch (verifiedStatus) {
                case InstrumentsInventory.Expected:
                    card.MainIconSource = ValidIconKey;
                    card.MainIconColor = Color.FromHex("#009688");
                    card.QuaternaryField = AppResources.INVENTORY_STATE_VALIDATED;
                    break;
                case InstrumentsInventory.UnexpectedAndInBound:
                    card.MainIconSource = WarningIconKey;
                    card.MainIconColor = Color.FromHex("#009688");
                    card.QuaternaryField = AppResources.INVENTORY_STATE_UNEXPECTED;
                    break;
                // Same warning icon as the in-bound case; only the lighter color and the label
                // tell the two apart.
                case InstrumentsInventory.UnexpectedAndOutOfBound:
                    card.MainIconSource = WarningIconKey;
                    card.MainIconColor = Color.FromHex("#e0e0e0");
                    card.QuaternaryField = AppResources.INVENTORY_STATE_OUT_OF_BOUND;
                    break;
                // Unknown codes land here along with "none": unverified icon, empty label, and
                // MainIconColor left as it was.
                case NoneStatus:
                default:
                    card.MainIconSource = UnverifiedIconKey;
                    card.QuaternaryField = string.Empty;
                    break;
            }       
        }
    }
}
