/*
 * Builds one inventory intervention per instrument and sends them all through the intervention
 * service in a single call. All of them share one generated comment, and location or user
 * attributes are attached depending on the save choices. The Comment property is a preview of that
 * text with newline separators. It is rebuilt in the constructor and each time a save flag
 * changes. ConfirmInventory rebuilds the text with " - " separators for the interventions that are
 * actually sent.
 */
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Services;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace MITEVEX.ViewModels
{
    public class ConfirmInterventionInventoryViewModel: BaseViewModel
    {
        /// <summary>
        /// Preview text for the view; it is overwritten whenever either save flag is set, so manual
        /// edits to it do not survive a flag change.
        /// </summary>
        private string _comment;
        private bool _saveLocationSelected;
        private bool _saveUserSelected;
        private string _inventoryLocation;
        private bool _inventoryLocationExists;
        private string _inventoryUser;
        private bool _inventoryUserExists;

        /// <summary>
        /// The caller's list reference is stored as given; each entry later yields exactly one
        /// Intervention.
        /// </summary>
        private List<InstrumentsInventory> _inventoryItems;
        private IInterventionService _interventionService;

        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                SetValue(ref _comment, value);
            }
        }

        public bool SaveLocationSelected
        {
            get
            {
                return _saveLocationSelected;
            }
            set
            {
                SetValue(ref _saveLocationSelected, value);
                // SetValue runs first so _generateComment reads the new flag value; swapping the
                // two lines would build the preview from the old state.
                Comment = _generateComment("\n");
            }
        }

        public bool SaveUserSelected
        {
            get
            {
                return _saveUserSelected;
            }
            set
            {
                SetValue(ref _saveUserSelected, value);
                Comment = _generateComment("\n");
            }
        }

        public bool InventoryLocationExists
        {
            get
            {
                return _inventoryLocationExists;
            }
            set
            {
                SetValue(ref _inventoryLocationExists, value);
            }
        }

        public bool InventoryUserExists
        {
            get
            {
                return _inventoryUserExists;
            }
            set
            {
                SetValue(ref _inventoryUserExists, value);
            }
        }

        public ConfirmInterventionInventoryViewModel(IInterventionService interventionService, List<InstrumentsInventory> instruments, string inventoryLocation, string user)
        {
            _interventionService = interventionService;
            _inventoryItems = instruments;
            _inventoryLocation = inventoryLocation;
            _inventoryUser = user;
            // True only for a non-null, non-empty string; a string of spaces still counts as
            // existing.
            InventoryLocationExists = inventoryLocation != null && String.Empty != inventoryLocation;
            InventoryUserExists = user != null && String.Empty != user;

            // Both save flags are still false here, so the first preview holds only the header and
            // the trailing tag.
            Comment = _generateComment("\n");
        }

        public async Task ConfirmInventory()
        {
            try
            {
                // The " - " separator turns the comment into a single line, and that same string
                // is placed on every intervention.
                string comment = _generateComment(" - ");
                List<Intervention> interventions = new List<Intervention>();
                foreach(InstrumentsInventory instrument in _inventoryItems)
                {
                    // Each intervention takes its Marquage and Etat from the instrument and is
                    // flagged as an inventory entry.
                    Intervention item = new Intervention()
                    {
                        Comment = comment,
                        Marquage = instrument.Marquage,
                        ResultingStatus = instrument.Etat,
                        Inventaire = true
                    };
                    interventions.Add(item);
                }
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                // An attribute is added only when it is both selected and non-empty. The two keys
                // differ, so Add never hits a duplicate, and the dictionary stays empty when
                // neither case applies.
                if (SaveLocationSelected && _inventoryLocationExists)
                {
                    attributes.Add("localisation", _inventoryLocation);
                }
                if (SaveUserSelected && _inventoryUserExists)
                {
                    attributes.Add("utilisateur", _inventoryUser);
                }
                // With an empty instrument list, an empty intervention list is still passed to the
                // service.
                await _interventionService.CreateManyInterventions(interventions, attributes);
            }
            catch (Exception e)
            {
                // The user-facing message is attached to the exception before it is passed on for
                // handling.
                ExceptionHandler.SetUserMessage(e, AppResources.UPDATE_INSTRUMENTS_FAILED);
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Builds the header from the resource format with date, time and user, then the optional
        /// location and holder lines, then a fixed tag. With " - ", the lines come out as "header -
        /// location : X - (MITEVEX)".
        /// </summary>
        private string _generateComment(string separator = "\n")
        {
            // Now is read once so the date and time strings come from the same instant, for
            // example "HH:mm" gives "09:05" in 24-hour form.
            DateTime date = DateTime.Now;
            string dateString = date.ToString("dd/MM/yyyy");
            string timeString = date.ToString("HH:mm");
            // Requires LoggedUser.user to be set; a null user throws here, before any text is
            // built.
            string userString = LoggedUser.user.LastName + " " + LoggedUser.user.FirstName;
            StringBuilder sb = new StringBuilder();
            // The resource format receives date, time and user name as arguments 0, 1 and 2.
            sb.Append(string.Format(AppResources.INTERVENTION_INVENTORY_COMMENT, dateString, timeString, userString));
            // The location line depends only on the selection flag and prints _inventoryLocation
            // as it is, even when empty.
            if (SaveLocationSelected)
            {
                sb.Append(separator).Append(AppResources.INVENTORY_LOCATION).Append(" : ").Append(_inventoryLocation);
            }
            if (SaveUserSelected)
            {
                sb.Append(separator).Append(AppResources.INSTRUMENT_USER).Append(" : ").Append(_inventoryUser);
            }
            // The tag is always the last segment, whichever optional lines were added.
            sb.Append(separator).Append("(MITEVEX)");
            return sb.ToString();
        }
    }
}
