/*
 * Runs the My instruments search page through the host. It adds criteria from the md-add list and
 * fills them by typing, by choosing a suggestion or by picking dates. It then applies them with
 * "Valider les filtres" and reads the resulting list through the Screens helpers Rows and
 * Marquage. Below finds the number of the control lying between two labels, so taps and picks
 * reach the right field. Each test checks the count header and the exact marquages that remain;
 * one also checks that emptying the fields brings back all nine.
 */
using System.Linq;
using Xunit;
using static MITEVEX.Tests.Screens;

namespace MITEVEX.Tests
{
    /// <summary>
    /// Filtering My instruments (J12) through the host: the search page's criteria, their values,
    /// validation and reset. jdupont's nine instruments are the seed's LYON ones.
    /// </summary>
    public class FilteringJobTests
    {
        [Fact]
        public void AnAddedCriterionWithAPickedValueShowsOnlyTheMatchingInstrumentsUntilReset()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(MyInstruments);
                // No criterion has a value yet: the page says no filter is active.
                Assert.Contains(AppResources.MESSAGE_FILTER_NO_ACTIVE, host.Tap(AppResources.PAGE_NAME_SEARCH_ENGINE));
                host.Tap("md-add");
                host.Tap("Section");
                // The screen returned by AJOUTER shows the new Section criterion, so its value
                // control is the one found between the Section and Zone labels.
                string screen = host.Tap("AJOUTER");
                host.Tap(Below(screen, "] Section", "] Zone"));
                // Typing "Ch" in field 2 narrows the suggestions so that "Chimie" can be tapped.
                host.Type(2, "Ch");
                host.Tap("Chimie");
                // VALIDATE closes the value popup. Once a criterion has a value, the
                // no-active-filter message goes away.
                screen = host.Tap(AppResources.VALIDATE);
                Assert.DoesNotContain(AppResources.MESSAGE_FILTER_NO_ACTIVE, screen);

                // The criteria reach the list only through "Valider les filtres". Three of the
                // nine instruments remain, in marquage order.
                screen = host.Tap("Valider les filtres");
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 3), screen);
                Assert.Equal(new[] { "M0004", "M0006", "M0010" }, Rows(screen).Select(Marquage));

                host.Tap(AppResources.PAGE_NAME_SEARCH_ENGINE);
                // Emptying every field and validating again removes the filter: the count returns
                // to nine.
                host.Tap(AppResources.LABEL_EMPTY_FIELDS);
                host.Tap(AppResources.VALIDATE);
                screen = host.Tap("Valider les filtres");
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 9), screen);
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void ATextCriterionMatchesPartOfTheMarquageInAnyCaseAndAnEmptyOneIsRefused()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(MyInstruments);
                string screen = host.Tap(AppResources.PAGE_NAME_SEARCH_ENGINE);
                host.Tap(Below(screen, "] Marquage", "] Zone"));

                // Validating the Marquage popup with nothing typed leaves the popup on screen, so
                // an empty text criterion is refused.
                screen = host.Tap(AppResources.VALIDATE);
                Assert.StartsWith("== TextFilterPopup ==", screen);

                // The lower-case "m001" matches M0010 but not M0001, whose characters never form
                // "M001". This shows the match is partial and ignores case.
                host.Type(2, "m001");
                host.Tap(AppResources.VALIDATE);
                screen = host.Tap("Valider les filtres");
                Assert.Contains(string.Format(AppResources.INSTRUMENTS, 1), screen);
                Assert.Equal(new[] { "M0010" }, Rows(screen).Select(Marquage));
                Assert.Empty(host.Crashes);
            }
        }

        [Fact]
        public void AChoiceAndADateRangeKeepThePlannedUsableInstrumentsDueInTheRange()
        {
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                host.Tap(MyInstruments);
                host.Tap(AppResources.PAGE_NAME_SEARCH_ENGINE);
                host.Tap("md-add");
                host.Tap("Soumis à planning");
                host.Tap("Date prochaine opération");
                string screen = host.Tap("AJOUTER");
                // The control found between the planning criterion's label and its first option is
                // tapped to choose the planned value.
                host.Tap(Below(screen, "] Soumis à planning", "( ) Soumis"));
                // Both date pickers are located by number under their "Du" and "au" labels, read
                // from the same screen, and each gets one end of the range.
                host.Pick(int.Parse(Below(screen, "] Du", "] Date")), "01/01/2028");
                host.Pick(int.Parse(Below(screen, "] au", "] Date")), "31/12/2029");

                screen = host.Tap("Valider les filtres");
                // M0002 is dormant, M0001 due in 2030, M0004 and M0010 not planned
                Assert.Equal(new[] { "M0003", "M0008", "M0009" }, Rows(screen).Select(Marquage));
                Assert.Empty(host.Crashes);
            }
        }
    }
}
