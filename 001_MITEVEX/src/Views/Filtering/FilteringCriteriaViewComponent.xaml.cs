using Xamarin.Forms.Xaml;
using MITEVEX.ViewModels.Filtering;
using MITEVEX.Views.Components.Cards;

namespace MITEVEX.Views.Filtering
{
    /// <summary>
    /// Abstract component to display individual filtering rules
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract partial class FilteringCriteriaViewComponent : DeletableCard
    {
        /// <summary>
        /// ViewModel is the BindingContext; the getter returns null when the context is not an
        /// IFilteringCriteria.
        /// </summary>
        public IFilteringCriteria ViewModel
        {
            get { return BindingContext as IFilteringCriteria; }
            set { BindingContext = value; }
        }

        /// <summary>
        /// Restore the component from a temporary deleted status
        /// </summary>
        public abstract void Restore();

        /// <summary>
        /// Protected, so only subclasses are built, each supplying Restore.
        /// </summary>
        protected FilteringCriteriaViewComponent ()
		    {
			    InitializeComponent();
        }
    }
}
