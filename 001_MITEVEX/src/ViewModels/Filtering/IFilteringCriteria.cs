/*
 * Declares a filter criterion bound to one column that can reset itself, add itself to a
 * SqlQueryBuilder or render itself as a query string.
 */
using MITEVEX.Helpers;

namespace MITEVEX.ViewModels.Filtering
{
    public interface IFilteringCriteria
    {
        string AffectedColumn { get; }
        void ResetCriteria();
        void ApplyToQuery(SqlQueryBuilder query);
        string GetQueryString();
        FilteringCriteriaBuildParameter BuildParameter { get; }
    }
}
