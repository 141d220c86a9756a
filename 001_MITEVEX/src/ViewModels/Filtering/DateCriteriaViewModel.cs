/*
 * Date-range filter criterion: it holds a begin and an end date, turns them into SQL WHERE clauses
 * and a URL query string, and announces every change through MessagingCenter under
 * "ChangedCriterias". Both dates come from ResetCriteria, a fixed early start and the current
 * time, so a new instance covers everything up to now. Clone writes the dates straight into the
 * fields, so the copy sends no change message for them.
 */
using MITEVEX.Helpers;
using System;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Filtering
{
    public class DateCriteriaViewModel : FilteringCriteriaBaseViewModel
    {
        private DateTime _beginDateCriteria;
        public DateTime BeginDateCriteria
        {
            get { return _beginDateCriteria; }
            set
            {
                _beginDateCriteria = value;

                // Sent on each assignment, even when the value is unchanged, so listeners refresh
                // after any set, including the two made by ResetCriteria.
                MessagingCenter.Send((FilteringCriteriaBaseViewModel)this, "ChangedCriterias");
            }
        }

        private DateTime _endDateCriteria;
        public DateTime EndDateCriteria
        {
            get { return _endDateCriteria; }
            set
            {
                _endDateCriteria = value;

                MessagingCenter.Send((FilteringCriteriaBaseViewModel)this, "ChangedCriterias");
            }
        }

        public DateCriteriaViewModel(FilteringCriteriaBuildParameter buildParameter)
            : base(buildParameter)
        {
            ResetCriteria();
        }

        public override void ApplyToQuery(SqlQueryBuilder query)
        {
            // MinValue counts as unset: if either bound is missing, no clause is added at all.
            if (BeginDateCriteria == DateTime.MinValue || EndDateCriteria == DateTime.MinValue)
                return;

            // Only year, month and day are kept, so a bound at 14:30 becomes midnight of the same
            // day before it is passed as a parameter.
            var dateTo = new DateTime(EndDateCriteria.Year, EndDateCriteria.Month, EndDateCriteria.Day);
            var dateFrom = new DateTime(BeginDateCriteria.Year, BeginDateCriteria.Month, BeginDateCriteria.Day);
            query.AddWhere(
                SqlExpressionCompiler.And(
                SqlExpressionCompiler.IsNotNull(GetSqlAffectedColumn),
                SqlExpressionCompiler.GreaterOrEqualsThan(GetSqlAffectedColumn)),
                dateFrom);

            query.AddWhere(
                SqlExpressionCompiler.And(
                    SqlExpressionCompiler.IsNotNull(GetSqlAffectedColumn),
                    SqlExpressionCompiler.LowerOrEqualsThan(GetSqlAffectedColumn)),
                dateTo);
            // This also limits results to rows whose lowercased state is one of the three listed
            // values. The 3 is the placeholder count and must match the array length.
            query.AddWhere(
                SqlExpressionCompiler.In(SqlExpressionCompiler.ToLower("i.Etat"),
                3),
                new object[] { "utilisable", "introuvable", "stock appelé" }
                );
        }

        public override string GetQueryString()
        {
            var querySb = new StringBuilder("startDate=")
                    .Append(BeginDateCriteria.ToString("yyyy-MM-dd"))
                    .Append("&endDate=")
                    .Append(EndDateCriteria.ToString("yyyy-MM-dd"));

            return querySb.ToString();
        }

        public override void ResetCriteria()
        {
            BeginDateCriteria = new DateTime(1900, 1, 1);
            EndDateCriteria = DateTime.Now;
        }

        public override bool Equals(object obj)
        {
            var criteria = obj as DateCriteriaViewModel;
            return criteria != null &&
                   base.Equals(obj) &&
                   _beginDateCriteria == criteria._beginDateCriteria &&
                   _endDateCriteria == criteria._endDateCriteria;
        }

        public override int GetHashCode()
        {
            var hashCode = 1224055964;
            hashCode = hashCode * -1521134295 + _beginDateCriteria.GetHashCode();
            hashCode = hashCode * -1521134295 + _endDateCriteria.GetHashCode();
            return hashCode;
        }
        #region Override Behavior Methods
        /// <summary>
        /// The constructor runs ResetCriteria first; the initializer then overwrites both fields
        /// without going through the setters.
        /// </summary>
        internal static DateCriteriaViewModel Clone(DateCriteriaViewModel viewModel) => new DateCriteriaViewModel(viewModel.BuildParameter) { _endDateCriteria = viewModel.EndDateCriteria, _beginDateCriteria = viewModel.BeginDateCriteria };
        #endregion 
    }
}
