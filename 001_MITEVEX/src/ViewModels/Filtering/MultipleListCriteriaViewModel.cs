/*
 * Filter criterion holding a list of accepted values for one column. A non-empty list becomes a
 * SQL IN clause and a comma-joined query-string pair; an empty one adds nothing. Any add, remove
 * or clear on the collection sends "ChangedCriterias" through MessagingCenter, via the handler
 * hooked in the constructor or in Clone.
 */
using MITEVEX.Helpers;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Filtering
{
    public class MultipleListCriteriaViewModel : FilteringCriteriaBaseViewModel
    {
        private ObservableCollection<string> _criterias;
        public ObservableCollection<string> Criterias
        {
            get { return _criterias; }
            set
            {
                _criterias = value;
            }
        }


        #region Override Behavior Methods
        public MultipleListCriteriaViewModel(FilteringCriteriaBuildParameter buildParameter)
            : base(buildParameter)
        {
            Criterias = new ObservableCollection<string>();

            Criterias.CollectionChanged += (object s, NotifyCollectionChangedEventArgs e) =>
            {
                ChangedCriterias();
            };
        }

        public static MultipleListCriteriaViewModel Clone(MultipleListCriteriaViewModel viewModel)
        {
            // The copy gets its own collection holding the same values, so editing it leaves the
            // source untouched.
            MultipleListCriteriaViewModel copy = new MultipleListCriteriaViewModel(viewModel.BuildParameter)
            {
                _criterias = new ObservableCollection<string>(viewModel.Criterias),
            };

            // Hooks the new collection so the copy's edits are announced; the handler added by the
            // constructor sits on the collection that this one replaced.
            copy.Criterias.CollectionChanged += (object s, NotifyCollectionChangedEventArgs e) =>
            {
                copy.ChangedCriterias();
            };

            return copy;
        }
        #endregion

        protected void ChangedCriterias() =>
            MessagingCenter.Send((FilteringCriteriaBaseViewModel)this, "ChangedCriterias");

        public override void ApplyToQuery(SqlQueryBuilder query)
        {
            if (Criterias.Any())
            {
                // One placeholder per value: three values give an IN with three parameters, bound
                // to the array in order.
                query.AddWhere(
                    SqlExpressionCompiler.In(GetSqlAffectedColumn, Criterias.Count()),
                    Criterias.ToArray()
                );
            }
        }

        public override string GetQueryString()
        {
            if (Criterias.Any())
            {
                // For AffectedColumn "site" with values a and b, this yields "site=a,b".
                var querySb = new StringBuilder(AffectedColumn)
                    .Append('=').Append(string.Join(",", Criterias));
                return querySb.ToString();
            }
            return string.Empty;
        }

        public override void ResetCriteria()
        {
            Criterias.Clear();
        }

        public override bool Equals(object obj)
        {
            MultipleListCriteriaViewModel criteria = obj as MultipleListCriteriaViewModel;
            // SequenceEqual makes order matter, so [a,b] and [b,a] are not equal.
            return criteria != null &&
                   base.Equals(obj) &&
                   _criterias.SequenceEqual(criteria._criterias);
        }
    }
}
