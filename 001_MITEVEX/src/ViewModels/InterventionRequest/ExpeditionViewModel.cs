/*
 * Holds the expedition dates and remark of an intervention request. Setting the expedition date
 * recomputes the return date from the intervention type selected in the shared preferences view
 * model, adding working days for some types. CheckRequiredExpeditionFields then validates both
 * dates against today and against each other, throwing a form error on the first failing rule.
 */
using MITEVEX.Exceptions;
using MITEVEX.ViewModels.Settings;
using System;
using System.Runtime.ExceptionServices;

namespace MITEVEX.ViewModels.InterventionRequest
{
    public class ExpeditionViewModel : BaseViewModel
    {
        /// <summary>
        /// Read by CalculateReturnDate, so it must be set before any expedition date is assigned.
        /// </summary>
        public PreferencesInterventionViewModel PreferencesInterventionViewModel;

        private DateTime plannedExpeditionDate;
        public DateTime PlannedExpeditionDate
        {
            get { return plannedExpeditionDate; }
            set
            {
                // Every assignment overwrites PlannedReturnDate, so a return date chosen by hand
                // has to be set after the expedition date.
                SetValue(ref plannedExpeditionDate, value);
                PlannedReturnDate = CalculateReturnDate(value);
            }
        }

        private DateTime plannedReturnDate;
        public DateTime PlannedReturnDate
        {
            get { return plannedReturnDate; }
            set
            {
                SetValue(ref plannedReturnDate, value);
            }
        }

        private string _remark;
        public string Remark
        {
            get
            {
                return _remark;
            }

            set
            {
                SetValue(ref _remark, value);
            }
        }


        public ExpeditionViewModel(PreferencesInterventionViewModel preferencesInterventionViewModel)
        {
            this.PreferencesInterventionViewModel = preferencesInterventionViewModel;
            // Runs after the preferences view model is stored, because setting the expedition date
            // reads its SelectedType.
            this.ClearExpedition();
        }

        public void CheckRequiredExpeditionFields()
        {
            if (this.PlannedExpeditionDate == DateTime.MinValue)
            {
                throw FormError.Create(FormErrorType.Empty, "Date d'expédition");
            }

            if (this.PlannedReturnDate == DateTime.MinValue)
            {
                throw FormError.Create(FormErrorType.Empty, "Date de retour");
            }

            // Compared with Today at midnight, so an expedition date of today at any hour passes,
            // while yesterday fails.
            if (DateTime.Compare(this.PlannedExpeditionDate, DateTime.Today) < 0)
            {
                throw FormError.Create(FormErrorType.InvalidDate, "Date d'expédition");
            }

            if (DateTime.Compare(this.PlannedReturnDate, DateTime.Today) < 0 || DateTime.Compare(this.PlannedReturnDate, PlannedExpeditionDate) < 0)
            {
                throw FormError.Create(FormErrorType.InvalidDate, "Date de retour");
            }
        }

        public DateTime CalculateReturnDate(DateTime value)
        {
            // Rebuilt from the ticks alone, which gives a date whose Kind is Unspecified.
            value = new DateTime(value.Ticks);
            // Checked in order, so a type name containing both words gets 5 working days; an unset
            // type or any other name keeps the same date.
            if (this.PreferencesInterventionViewModel.SelectedType != null && this.PreferencesInterventionViewModel.SelectedType.Name.Contains("Vérification"))
            {
                return CalculateOpenDaysOnly(5, value);
            }else if (this.PreferencesInterventionViewModel.SelectedType != null && this.PreferencesInterventionViewModel.SelectedType.Name.Contains("Réparation"))
            {
                return CalculateOpenDaysOnly(20, value);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Counts working days from startDate inclusive until nbOfDays + 1 are seen, adds one day
        /// for each weekend day crossed, and offsets the start by that total. From a Friday with 5:
        /// that Friday, Monday to Thursday and the next Friday are counted, two weekend days add 2,
        /// so the result is the Friday a week later.
        /// </summary>
        public DateTime CalculateOpenDaysOnly(int nbOfDays, DateTime startDate)
        {
            var initDate = startDate;
            var i = 0;
            var definitif = nbOfDays;
            while(i <= definitif)
            {
                if (startDate.DayOfWeek != DayOfWeek.Saturday && startDate.DayOfWeek != DayOfWeek.Sunday)
                {
                    i++;
                }
                else
                {
                    nbOfDays++;
                }
                startDate = startDate.AddDays(1);
            }
            return initDate.AddDays(nbOfDays);
        }

        public void ClearExpedition()
        {
            // The return date is set after the expedition date, so it ends up equal to now instead
            // of the computed date.
            this.PlannedExpeditionDate = DateTime.Now;
            this.PlannedReturnDate = DateTime.Now;
            this.Remark = null;
        }
    }

}
