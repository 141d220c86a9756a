
/*
 * Backs the intervention request confirmation view with a comment text, the number of instruments
 * involved and the kind of intervention.
 */
namespace MITEVEX.ViewModels
{
    public class ConfirmInterventionRequestViewModel : BaseViewModel
    {
        private string comment;
        private int instrumentCount;
        private string interventionNature;

        public string Comment
        {
            get => comment;
            set => SetValue(ref comment, value);
        }

        public int InstrumentCount
        {
            get => instrumentCount;
            set => SetValue(ref instrumentCount, value);
        }

        public string InterventionNature
        {
            get => interventionNature;
            set => SetValue(ref interventionNature, value);
        }

        /// <summary>
        /// Comment always starts as the localized confirmation message from AppResources, while the
        /// count and nature come from the caller; all three are written through SetValue, like any
        /// later change.
        /// </summary>
        public ConfirmInterventionRequestViewModel(int instrumentCount, string interventionNature)
        {
            this.Comment = AppResources.INTERVENTION_REQUEST_CONFIRMATION_MESSAGE;
            this.InstrumentCount = instrumentCount;
            this.InterventionNature = interventionNature;
        }
    }
}
