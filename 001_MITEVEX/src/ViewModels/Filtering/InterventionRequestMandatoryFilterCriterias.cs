/*
 * Restricts an SQL query to rows under the sqlAlias alias whose Encours is "0" and whose Etat is
 * none of four listed states, by adding one WHERE condition per rule. It adds no text to the query
 * string and has no state to reset.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using System.Linq.Expressions;
using MITEVEX.Services;
using MITEVEX.Models;
using MITEVEX.Helpers;

namespace MITEVEX.ViewModels.Filtering
{
    public class InterventionRequestMandatoryFilterCriterias
        : FilteringCriteriaBaseViewModel
    {
        public InterventionRequestMandatoryFilterCriterias()
            : base(null)
        {
        }

        public override void ApplyToQuery(SqlQueryBuilder query)
        {
            query.AddWhere(SqlExpressionCompiler.Equal(sqlAlias + ".Encours"), "0");
            // Each excluded Etat value gets its own NotEqual condition.
            query.AddWhere(SqlExpressionCompiler.NotEqual(sqlAlias + ".Etat"), "Réformé");
            query.AddWhere(SqlExpressionCompiler.NotEqual(sqlAlias + ".Etat"), "Cédé hors du parc");
            query.AddWhere(SqlExpressionCompiler.NotEqual(sqlAlias + ".Etat"), "Prété hors du parc");
            query.AddWhere(SqlExpressionCompiler.NotEqual(sqlAlias + ".Etat"), "Rebuté");
        }

        public override string GetQueryString()
        {
            return string.Empty;
        }

        public override void ResetCriteria()
        {
            /* Nothing to do */
        }

        public override bool Equals(object obj)
        {
            // Equality depends only on the type, so any two instances are equal.
            return obj is InterventionRequestMandatoryFilterCriterias;
        }
    }
}
