/*
 * Free-text variant of the list criterion: a row matches when its column contains any one of the
 * entered texts, ignoring case.
 */
using MITEVEX.Helpers;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Filtering
{
    public class MultipleTextCriteriaViewModel : MultipleListCriteriaViewModel
    {
        public MultipleTextCriteriaViewModel(FilteringCriteriaBuildParameter buildParameter)
            : base(buildParameter)
        {
        }

        public override void ApplyToQuery(SqlQueryBuilder query)
        {
            if (Criterias.Any())
            {
                // Builds one Contains over the lowercased column per text, joined by OR, with the
                // lowercased texts as parameters in the same order. For example, "Ab" and "cd"
                // give two OR'ed conditions bound to ab and cd.
                query.AddWhere(
                    SqlExpressionCompiler.Or(
                        Criterias.Select(c => SqlExpressionCompiler.Contains(SqlExpressionCompiler.ToLower(GetSqlAffectedColumn)))
                        .ToArray()
                    ),
                    Criterias.Select(c => c.ToLower())
                        .ToArray()
                );
            }
        }
        #region Override Behavior Methods
        public static MultipleTextCriteriaViewModel Clone(MultipleTextCriteriaViewModel viewModel)
        {
            MultipleTextCriteriaViewModel copy = new MultipleTextCriteriaViewModel(viewModel.BuildParameter)
            {
                Criterias = new ObservableCollection<string>(viewModel.Criterias)
            };

            // Without this handler, edits to the copy's collection would send no change messages.
            copy.Criterias.CollectionChanged += (object s, NotifyCollectionChangedEventArgs e) =>
            {
                copy.ChangedCriterias();
            };

            return copy;
        }
        #endregion 
    }
}
