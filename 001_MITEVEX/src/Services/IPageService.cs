/*
 * Declares page-level actions: starting synchronization with a step configuration, and building a
 * confirmation popup for inventory items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MITEVEX.Models;
using MITEVEX.Views.Intervention.InventoryIntervention;

namespace MITEVEX.Services
{
    public interface IPageService
    {
        void StartSynchronizationPage(SynchronizationStep configStep, bool redirectToMainPage = false, bool force = false);
        /// <summary>
        /// onValidate is an async callback that the caller supplies along with the items, location
        /// and user.
        /// </summary>
        ConfirmInventoryInterventionPopupPage CreateConfirmInventoryPopup(List<InstrumentsInventory> inventoryItems, string localisation, string user, System.Func<Task> onValidate);
    }
}
