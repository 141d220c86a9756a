/*
 * Tests the intervention presets end to end. The form on the phone saves, edits and deletes
 * presets in the server's Preferences list, which the Presets helper reads for the logged-in login
 * under the server's Gate lock. The first test also checks the version item and that an opened
 * preset shows its own sender. The second test checks the refusal without network, a missing name
 * and a name already used.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// The settings (menu): the intervention preferences (saved presets of the request form, per
    /// intervention type) and the version item.
    /// </summary>
    public class SettingsJobTests
    {
        [Fact]
        public void APresetIsCreatedChangedAndDeletedOnTheServerAndTheVersionIsShown()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap("Menu");
                host.Tap(AppResources.PAGE_NAME_SETTINGS);
                // Tapping the version item leaves the settings page in place, with the app version
                // shown beside the item's title.
                string screen = host.Tap(AppResources.PREFERENCES_VERSION_TITLE);
                Assert.StartsWith("== " + AppResources.PAGE_NAME_SETTINGS + " ==", screen);
                Assert.Contains(AppResources.PREFERENCES_VERSION_TITLE + " | " + AppResources.APP_VERSION, screen);

                screen = host.Tap(AppResources.PREFERENCES_INTERVENTION_TITLE);
                // The screen's "\r" characters are removed so the line can be matched as ending
                // right after the type name, whichever newline the screen uses.
                Assert.Contains("Ligne Vérification\n", screen.Replace("\r", ""));
                Assert.Contains("Ligne Étalonnage", screen);
                screen = host.Tap("Vérification");
                Assert.Contains(AppResources.LABEL_PREFERENCES_EMPTY_LIST, screen);

                // A new preset's form starts with the logged-in user as sender.
                screen = host.Tap("md-add");
                Assert.Contains("Nom de l'expéditeur * : DUPONT Jean", screen);
                // These field numbers belong to the new form: 4 is the preset name, and 6 and 7
                // are pickers. The supplier is chosen from a list that is closed with "Valider".
                host.Type(4, "Atelier Lyon");
                host.Pick(6, "En atelier");
                host.Pick(7, "Prestataire externe");
                host.Tap("8");
                host.Tap("ACME Étalonnage");
                host.Tap("Valider");
                // Picking another sender in field 15 makes the preset's sender differ from the
                // logged-in user.
                host.Pick(15, "MARTIN Marie");
                host.Pick(21, "Par le prestataire");
                screen = host.Tap(AppResources.SAVE);

                Assert.Contains("Ligne Atelier Lyon", screen);
                var preset = Presets(phone).Single();
                Assert.Equal("Atelier Lyon", (string)preset["saveName"]);
                // The saved preset holds the ids of the chosen intervention type, location type
                // and supplier, along with the supplier's e-mail.
                Assert.Equal(new[] { 1, 2, 200 }, new[] { (int)preset["interventionTypeID"], (int)preset["locationTypeID"], (int)preset["supplierID"] });
                Assert.Equal("contact@acme-etalonnage.fr", (string)preset["supplierEmail"]);
                // Choosing carriage by the provider is stored as "provider".
                Assert.Equal("provider", (string)preset["carrierMode"]);

                // the logged-in user is selected first, then the preset's sender: its coordinates are the ones shown
                for (int open = 0; open < 5; open++)
                {
                    if (open > 0)
                    {
                        host.Back();
                    }
                    screen = host.Tap("Atelier Lyon");
                    Assert.Contains("Nom de l'expéditeur * : MARTIN Marie", screen);
                    Assert.Contains("Téléphone : 04 72 00 10 02", screen);
                    Assert.Contains("E-mail : marie.martin@mitevex.fr", screen);
                }
                Assert.StartsWith("== Atelier Lyon ==", screen);
                Assert.Contains("Champ " + AppResources.PREFERENCES_SAVE_NAME + " : Atelier Lyon", screen);
                Assert.Contains("Prestataire * : ACME Étalonnage", screen);
                // When editing, the fields are numbered one further on: the name is field 5 and
                // the location picker is field 7.
                host.Type(5, "Sur site Lyon");
                host.Pick(7, "Sur site");
                screen = host.Tap(AppResources.SAVE);

                Assert.Contains("Ligne Sur site Lyon", screen);
                // The renamed preset replaces the old one rather than adding a second, as Single
                // below also checks.
                Assert.DoesNotContain("Atelier Lyon", screen);
                preset = Presets(phone).Single();
                Assert.Equal("Sur site Lyon", (string)preset["saveName"]);
                Assert.Equal(1, (int)preset["locationTypeID"]);
                // The sender is kept as its id, held in a string, together with the phone and
                // e-mail shown on screen.
                Assert.Equal(new[] { "2", "04 72 00 10 02", "marie.martin@mitevex.fr" }, new[] { (string)preset["senderID"], (string)preset["senderPhone"], (string)preset["senderEmail"] });

                host.Tap("Sur site Lyon");
                // The delete confirmation reuses the instrument inventory's delete message, and
                // its validate button is tapped by its id.
                screen = host.Tap(AppResources.TOOLTIP_DELETE_PREFERENCE);
                Assert.Contains(AppResources.POPUP_MESSAGE_DELETE_INSTRUMENT_INVENTORY, screen);
                screen = host.Tap("ConfirmationPopup_Validate");

                Assert.Contains(AppResources.LABEL_PREFERENCES_EMPTY_LIST, screen);
                Assert.Empty(Presets(phone));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void PreferencesNeedTheNetworkAndAPresetANameOfItsOwn()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                lock (phone.Server.Gate)
                {
                    // A preset is added straight on the server. Its _login property ties it to the
                    // login that Presets filters on.
                    phone.Server.Preferences.Add(new JObject { ["saveName"] = "Atelier Lyon", ["userLogin"] = "jdupont", ["interventionTypeID"] = 1, ["_login"] = "jdupont" });
                }
                host.Tap("Menu");
                host.Tap(AppResources.PAGE_NAME_SETTINGS);

                string screen;
                // While Offline is in scope, the intervention preferences do not open: the
                // settings page stays, with the connect-to-network message.
                using (Phone.Offline())
                {
                    screen = host.Tap(AppResources.PREFERENCES_INTERVENTION_TITLE);
                }
                Assert.StartsWith("== " + AppResources.PAGE_NAME_SETTINGS + " ==", screen);
                Assert.Contains(AppResources.CONNECT_TO_NETWORK, screen);

                // Out of that scope, the list opens again.
                host.Tap(AppResources.PREFERENCES_INTERVENTION_TITLE);
                host.Tap("Vérification");
                host.Tap("md-add");
                // Saving with no name is refused with the empty-field message for the preset name.
                screen = host.Tap(AppResources.SAVE);
                Assert.Contains(string.Format(AppResources.FORM_INPUT_ERROR_EMPTY, AppResources.PREFERENCES_SAVE_NAME), screen);

                host.Type(4, "Atelier Lyon");
                screen = host.Tap(AppResources.SAVE);
                // The name already taken by the server's preset is refused, and no second preset
                // is saved.
                Assert.Contains(string.Format(AppResources.FORM_INPUT_ERROR_ALREADY_USED, AppResources.PREFERENCES_SAVE_NAME), screen);
                Assert.Single(Presets(phone));
                Assert.Empty(host.Crashes);
            }
        }

        /// <summary>jdupont's presets on the server.</summary>
        static JObject[] Presets(Phone phone)
        {
            lock (phone.Server.Gate)
            {
                // ToArray copies the matches before the lock is released, so callers read them
                // without holding Gate.
                return phone.Server.Preferences.Where(p => (string)p["_login"] == "jdupont").ToArray();
            }
        }
    }
}
