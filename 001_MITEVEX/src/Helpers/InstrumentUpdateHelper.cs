/*
 * Holds a location and a holder chosen once, builds an update from them and sends it for a set of
 * instruments. CreateInstrumentUpdate supplies the update, and CreateInstrumentAttr the entries
 * that the caller puts in its Instruments list. MakeUpdate then sends it and shows a confirmation.
 */
using System.Linq;
using System.Threading.Tasks;
using MITEVEX.Models;
using MITEVEX.Services;

namespace MITEVEX.Helpers
{
    /// <summary>
    /// Builds one location and holder change for several instruments and sends it to the server.
    /// </summary>
    public class InstrumentUpdateHelper
    {
        private readonly string _localisation;
        private readonly string _utilisateur;
        private readonly IInstrumentService _instrumentService;
        private readonly IUserMessages _userMessages;

        public InstrumentUpdateHelper(string localisation, string utilisateur, IInstrumentService instrumentService, IUserMessages userMessages)
        {
            _localisation = localisation;
            _utilisateur = utilisateur;
            _instrumentService = instrumentService;
            _userMessages = userMessages;
        }

        /// <summary>
        /// The update is marked as changed locally, so a copy stored offline is pushed by the next
        /// synchronisation.
        /// </summary>
        public InstrumentsUpdate CreateInstrumentUpdate()
        {
            return new InstrumentsUpdate
            {
                Localisation = _localisation,
                Utilisateur = _utilisateur,
                Sync_Updated = true
            };
        }

        public InstrumentAttr CreateInstrumentAttr(Instrument instrument)
        {
            // Marquage is the value that MakeUpdate later sends to identify this instrument.
            return new InstrumentAttr
            {
                ServerId = instrument.ServerId,
                Marquage = instrument.Marquage
            };
        }

        public async Task MakeUpdate(InstrumentsUpdate instrumentsUpdate)
        {
            // Only these two fields are set, and they are read from the update passed in, not from
            // the constructor's values.
            var changes = new Instrument
            {
                Localisation = instrumentsUpdate.Localisation,
                Utilisateur = instrumentsUpdate.Utilisateur
            };
            // The service identifies instruments by Marquage alone. A null Instruments list makes
            // Select throw before any call is made.
            await _instrumentService.UpdateInstrumentsByMarquage(instrumentsUpdate.Instruments.Select(i => i.Marquage).ToList(), changes);
            // This is reached only if the service call completes. A failure propagates to the
            // caller and no message is shown here.
            _userMessages.ShowInfoMessage(AppResources.UPDATE_SUCCEED);
        }
    }
}
