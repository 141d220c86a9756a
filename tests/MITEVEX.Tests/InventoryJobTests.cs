/*
 * Drives the inventory from its Home tile: each test chooses or keeps a population, opens the
 * verification, finds instruments with the reader or by hand, and validates, then checks the
 * server's interventions and the local InstrumentsInventory, Intervention and InstrumentUser
 * tables. StartVerification opens the verification and connects the reader, Scan reads a code and
 * asserts the found counter, and After, imported from Screens, picks an element next to a label.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static MITEVEX.Tests.Screens;

namespace MITEVEX.Tests
{
    /// <summary>
    /// The inventory (Home tile): the population chosen through the filter, instruments found with
    /// the Bluetooth reader or checked by hand, the validation sent to the server as interventions.
    /// </summary>
    public class InventoryJobTests
    {
        [Fact]
        public void AFilteredPopulationScannedAndCheckedByHandReachesTheServerAsInterventions()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(AppResources.PAGE_NAME_INVENTORY_INTERVENTION);

                // The population: the instruments of make FACOM (M0008 and M0009).
                string screen = host.Tap("Recherche");
                // The element placed after "Marque" and before "Zone" is the brand filter.
                host.Tap(After(screen, "Marque", "Zone"));
                // The text goes to element number 2, the filter's search field.
                host.Type(2, "FAC");
                host.Tap("FACOM");
                host.Tap("Valider");
                screen = host.Tap("Valider les filtres");
                Assert.Contains("2 instrument(s)", screen);

                screen = StartVerification(host);
                // The counter's total is the filtered population of 2.
                Assert.Contains("/ 2 instrument(s) vérifié(s)", screen);

                // Nothing found yet: validating says so.
                screen = host.Tap("Valider");
                // With nothing found, validating only shows a message, whose popup must be closed
                // before going on.
                Assert.Contains(AppResources.INTERVENTION_REQUEST_NO_INSTRUMENT_SELECTED, screen);
                host.Tap("InformativePopup_Close");

                Scan(host, "M0008", 1);
                // M0009 is checked by hand through its unchecked radio button, which asks for a
                // confirmation.
                screen = host.Tap(After(host.Screen(), "M0009", "md-radio-button-unchecked"));
                Assert.Contains(AppResources.POPUP_MESSAGE_CONFIRM_CHECK_INVENTORY, screen);
                host.Tap("ConfirmationPopup_Validate");
                // An instrument of the perimeter outside the population is found unexpected.
                Scan(host, "M0001", 3);
                screen = host.Tap("○ Vérifiés");
                Assert.Contains("M0008 | " + AppResources.INVENTORY_STATE_VALIDATED, screen);
                Assert.Contains("M0009 | " + AppResources.INVENTORY_STATE_VALIDATED, screen);
                Assert.Contains("M0001 | " + AppResources.INVENTORY_STATE_UNEXPECTED, screen);

                host.Tap("Valider");
                screen = host.Tap("ConfirmInventoryPopup_Validate");

                Assert.Contains(AppResources.SYNCHRONIZATION_MESSAGE_STEP_SYNC_INTERVENTIONS, screen);
                var sent = phone.Server.Interventions;
                // Sorted before comparing, because the order of sending is not relied on.
                Assert.Equal(new[] { "M0001", "M0008", "M0009" }, sent.Select(i => (string)i["marquage"]).OrderBy(m => m));
                Assert.All(sent, i => Assert.StartsWith("Inventaire du ", (string)i["generalComments"]));
                // The unexpected instrument is still sent with the state Utilisable.
                Assert.Equal("Utilisable", (string)sent.Single(i => (string)i["marquage"] == "M0001")["status"]);
                using (var database = phone.Database())
                {
                    // Once sent, the inventory rows and the pending interventions are both removed
                    // locally.
                    Assert.Equal(0, database.ExecuteScalar<int>("SELECT count(*) FROM InstrumentsInventory"));
                    Assert.Equal(0, database.ExecuteScalar<int>("SELECT count(*) FROM Intervention"));
                    // The instruments brought back after the interventions keep one link each to the user.
                    Assert.Equal(0, database.ExecuteScalar<int>(
                        "SELECT count(*) FROM (SELECT InstrumentId FROM InstrumentUser GROUP BY UserId, InstrumentId HAVING count(*) > 1)"));
                }
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void OfflineTheValidationIsKeptWithTheNewLocationAndSentAtTheNextSynchronisation()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(AppResources.PAGE_NAME_INVENTORY_INTERVENTION);
                StartVerification(host);
                // Only M0005 is found, so the pending intervention holds M0005 alone.
                Scan(host, "M0005", 1);
                host.Tap("Modifier");
                // The new location goes to element number 5 of the modification popup.
                host.Type(5, "Armoire 4");
                host.Tap("ModificationPopup_Validate");
                host.Tap("Valider");
                // The switch asks for the new location to be saved along with the validation.
                host.Tap("ConfirmInventoryPopup_SaveLocationSwitch");

                string screen;
                // Only the validating tap runs offline; the scope ends after it and later steps
                // are online again.
                using (Phone.Offline())
                {
                    screen = host.Tap("ConfirmInventoryPopup_Validate");
                }

                Assert.Contains(AppResources.LOCAL_DATABASE_MODIFICATION, screen);
                Assert.Empty(phone.Server.Interventions);
                using (var database = phone.Database())
                {
                    // Offline, the intervention stays in the local table with the location it must
                    // apply.
                    Assert.Equal("M0005|Armoire 4", database.ExecuteScalar<string>("SELECT Marquage || '|' || UpdateInstrumentLocation FROM Intervention"));
                }

                host.Tap("Menu");
                // The synchronisation from the menu sends the kept intervention and updates the
                // location on both sides.
                screen = host.Tap(AppResources.MENU_ITEM_SYNC);

                Assert.Contains(AppResources.SYNCHRONIZATION_MESSAGE_STEP_SYNC_INTERVENTIONS, screen);
                Assert.Equal("M0005", (string)phone.Server.Interventions.Single()["marquage"]);
                Assert.Equal("Armoire 4", (string)phone.Server.Instruments.Single(i => (string)i["marquage"] == "M0005")["localisation"]);
                using (var database = phone.Database())
                {
                    Assert.Equal(0, database.ExecuteScalar<int>("SELECT count(*) FROM Intervention"));
                    Assert.Equal("Armoire 4", database.ExecuteScalar<string>("SELECT Localisation FROM Instrument WHERE Marquage = 'M0005'"));
                }
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void AnInventoryInProgressResumesWhereItWasUntilANewSearchDiscardsIt()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(AppResources.PAGE_NAME_INVENTORY_INTERVENTION);
                StartVerification(host);
                Scan(host, "M0002", 1);
                // M0010 is removed from the population through its md-close button, after a
                // confirmation.
                host.Tap(After(host.Screen(), "M0010", "md-close"));
                host.Tap("ConfirmationPopup_Validate");

                // Left through the menu and opened again from Home.
                host.Tap("Menu");
                host.Tap(AppResources.PAGE_HOME);
                host.Tap(AppResources.PAGE_NAME_INVENTORY_INTERVENTION);
                string screen = host.Tap("md-playlist-add-check");

                // Reopened from Home, the verification still shows 1 found out of 8, and M0010 is
                // still removed.
                Assert.Matches(@"\] 1\s+\[\d+\] / 8 instrument\(s\) vérifié\(s\)", screen);
                Assert.DoesNotContain("M0010", screen);
                Assert.Contains("M0002 | " + AppResources.INVENTORY_STATE_VALIDATED, host.Tap("○ Vérifiés"));

                host.Back();
                screen = host.Tap("Recherche");
                // A new search over an inventory in progress asks first, and confirming discards
                // it.
                Assert.Contains(AppResources.POPUP_MESSAGE_NEW_INVENTORY, screen);
                host.Tap("ConfirmationPopup_Validate");

                using (var database = phone.Database())
                {
                    // Discarding empties the local inventory and sends nothing to the server.
                    Assert.Equal(0, database.ExecuteScalar<int>("SELECT count(*) FROM InstrumentsInventory"));
                }
                Assert.Empty(phone.Server.Interventions);
                Assert.Empty(host.Crashes);
            }
        }

        /// <summary>Opens the verification of the listed population and connects the Bluetooth reader from its button.</summary>
        static string StartVerification(AndroidHost.Host host)
        {
            host.Tap("md-playlist-add-check");
            host.Tap("md-add");
            host.Tap("douchette.png");
            return host.Tap("Lecteur Bluetooth");
        }

        /// <summary>The Bluetooth reader reads code, which makes found instruments found.</summary>
        static void Scan(AndroidHost.Host host, string code, int found)
        {
            string screen = host.Scan(code);
            // The found counter is an element with the count, followed by the element "/ total".
            // The code and the screen are printed when it fails.
            Assert.True(Regex.IsMatch(screen, @"\] " + found + @"\s+\[\d+\] / "), code + " was not found:\n" + screen);
        }
    }
}
