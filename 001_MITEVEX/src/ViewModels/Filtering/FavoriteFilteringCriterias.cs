/*
 * Filters to favorite instruments with one checkbox: when checked it adds iu.Favorite = 1 to the
 * query and "Favorite" to the query string. Every assignment of FavoriteChecked broadcasts
 * "ChangedCriterias", and the class takes no column or title from a build parameter.
 */
using MITEVEX.Helpers;
using Xamarin.Forms;

namespace MITEVEX.ViewModels.Filtering
{
    public class FavoriteFilteringCriterias : FilteringCriteriaBaseViewModel
    {
        private bool _favoriteChecked;

        public bool FavoriteChecked
        {
            get { return _favoriteChecked; }
            set
            {
                _favoriteChecked = value;
                MessagingCenter.Send<FilteringCriteriaBaseViewModel>(this, "ChangedCriterias");
            }
        }

        /// <summary>
        /// Passes a null build parameter, so the inherited AffectedColumn, Title and
        /// GetSqlAffectedColumn would throw if read.
        /// </summary>
        public FavoriteFilteringCriterias() : base(null)
        {
        }

        public override void ApplyToQuery(SqlQueryBuilder query)
        {
            if (FavoriteChecked)
            {
                query.AddWhere(SqlExpressionCompiler.Equal("iu.Favorite"), 1);
            }
        }

        public override string GetQueryString()
        {
            // Like the SQL filter, only a checked box gives a condition.
            return FavoriteChecked ? "Favorite" : string.Empty;
        }

        public override void ResetCriteria()
        {
            FavoriteChecked = false;
        }

        public override bool Equals(object obj)
        {
            // Compares only the checkbox and skips base.Equals, which would read the null build
            // parameter.
            var model = obj as FavoriteFilteringCriterias;
            return model != null &&
                   FavoriteChecked == model.FavoriteChecked;
        }

        public override int GetHashCode()
        {
            return -1821409970 + FavoriteChecked.GetHashCode();
        }

        internal static FavoriteFilteringCriterias Clone(FavoriteFilteringCriterias viewModel)
        {
            return new FavoriteFilteringCriterias()
            {
                _favoriteChecked = viewModel.FavoriteChecked
            };
        }
    }
}
