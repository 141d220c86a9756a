/*
 * Asks the instrument service for the logged user's access level to an instrument, then pushes
 * that instrument's card with the level onto the navigation stack given at construction.
 */
using System.Threading.Tasks;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.Views.InstrumentInfo;
using Xamarin.Forms;

namespace MITEVEX.Helpers
{
    /// <summary>
    /// Opens the card of an instrument with the logged user's access level to it.
    /// </summary>
    public class OpenInstrumentHelper
    {
        private readonly INavigation _navigation;
        private readonly IInstrumentService _instrumentService;

        public OpenInstrumentHelper(INavigation navigation, IInstrumentService instrumentService)
        {
            _navigation = navigation;
            _instrumentService = instrumentService;
        }

        public async Task OpenInstrumentPage(Instrument instrument)
        {
            // Awaited before the push, so the card is always built with the level already known.
            int instrumentAccessLevel = await _instrumentService.CanUserAccessInstrument(instrument, LoggedUser.user);
            await _navigation.PushAsync(new InstrumentCard(instrument, instrumentAccessLevel));
        }
    }
}
