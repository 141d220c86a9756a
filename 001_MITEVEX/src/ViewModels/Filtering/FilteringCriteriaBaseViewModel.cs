/*
 * Shared base for filter criteria: it reads the column and title from a build parameter and
 * prefixes the column with the instruments table alias for SQL. Query building, the query string
 * and reset are left to subclasses.
 */
using MITEVEX.Helpers;
using MITEVEX.ViewModels.Filtering;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Filtering
{
    public abstract class FilteringCriteriaBaseViewModel : BaseViewModel, IFilteringCriteria
    {
        // SQL request alias of the "Instruments" table
        protected string sqlAlias = "i";
        private FilteringCriteriaBuildParameter _buildParameter;

        public abstract void ApplyToQuery(SqlQueryBuilder query);
        public abstract string GetQueryString();
        public abstract void ResetCriteria();

        /// <summary>
        /// The field which will be affected by this filter in the query
        /// </summary>
        public string AffectedColumn
        {
            // Reads through the build parameter, so this throws NullReferenceException when
            // BuildParameter is null.
            get { return _buildParameter.AffectedProperty; }
        }

        public string Title
        {
            get { return _buildParameter.Title; }
        }

        public FilteringCriteriaBuildParameter BuildParameter
        {
            get { return _buildParameter; }
            set { _buildParameter = value; }
        }

        protected FilteringCriteriaBaseViewModel(FilteringCriteriaBuildParameter buildParameter)
        {
            BuildParameter = buildParameter;
        }

        public string GetSqlAffectedColumn
        {
            // E.g. AffectedColumn "Marquage" gives "i.Marquage".
            get { return sqlAlias + "." + AffectedColumn; }
        }

        public override bool Equals(object obj)
        {
            // Two criteria are equal when they target the same column with the same title;
            // subclasses add their own state to this check.
            var model = obj as FilteringCriteriaBaseViewModel;
            return model != null &&
                   AffectedColumn == model.AffectedColumn &&
                   Title == model.Title;
        }
    }
}
