/*
 * Holds the provider list and the single selected provider for a single-choice tree view.
 * ElementSelected is the interface-facing alias: reading and writing it go through
 * ProviderSelected, so both names always refer to the same value.
 */
using MITEVEX.Custom;
using MITEVEX.Events;
using MITEVEX.Helpers;
using MITEVEX.Models;
using MITEVEX.Services;
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace MITEVEX.ViewModels
{
    public class InterventionRequestViewModel_Prestataires : BaseViewModel, ISelectableTreeViewViewModel_Single
    {

        private IEnumerable<ISelectedTreeView_Model> _providers;
        private ISelectedTreeView_Model _providerSelected;

        public IEnumerable<ISelectedTreeView_Model> Providers
        {
            set
            {
                SetValue(ref _providers, value);
            }
            get
            {
                return _providers;
            }
        }

        public ISelectedTreeView_Model ProviderSelected
        {
            set
            {
                SetValue(ref _providerSelected, value);
            }
            get
            {
                return _providerSelected;
            }
        }

        /// <summary>
        /// Setting this goes through ProviderSelected's setter, so SetValue runs there rather than
        /// here.
        /// </summary>
        public ISelectedTreeView_Model ElementSelected
        {
            get { return ProviderSelected; }
            set { ProviderSelected = value; }
        }
    }
}
