/*
 * Assembles a query from a base string plus WHERE, ORDER BY and LIMIT clauses, and gathers the
 * bound values alongside. Conditions and settings may be added in any order before Build
 * concatenates them. Parameters follow the order of the AddWhere calls, which matches the
 * placeholder order in the joined WHERE.
 */
namespace MITEVEX.Helpers
{
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Pairs one condition fragment with the values for its placeholders.
	/// </summary>
	internal class SqlQueryWhereParams
	{
		public string Condition { get; set; }

		public object[] Parameters { get; set; }

		public SqlQueryWhereParams(string condition, params object[] args)
		{
			this.Condition = condition;
			this.Parameters = args;
		}
	}

	public class SqlQueryBuilder
	{
		readonly List<SqlQueryWhereParams> _wheres;
		readonly List<string> _orderBy;
		int _limit;
		int _offset;
		readonly string _innerQuery;

		public SqlQueryBuilder(string baseQuery)
		{
			this._innerQuery = baseQuery;
			this._wheres = new List<SqlQueryWhereParams>();
			this._orderBy = new List<string>();
			// -1 marks the value as unset, and Build then leaves that part out.
			this._limit = -1;
			this._offset = -1;
		}

		public void AddWhere(string where, params object[] args)
		{
			// An empty condition is dropped together with its arguments.
			if (!string.IsNullOrEmpty(where))
			{
				this._wheres.Add(new SqlQueryWhereParams(where, args));
			}
		}

		public void AddOrderBy(string orderBy)
		{
			this._orderBy.Add(orderBy);
		}

		public void SetLimit(int limit)
		{
			this._limit = limit;
		}

		public void SetOffset(int offset)
		{
			this._offset = offset;
		}

		public SqlQuery Build()
		{
			// Blank entries are skipped, and a repeated entry is kept only once.
			var orderBy = this._orderBy.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
			var whereString = "";
			var whereParams = new List<object>();
			if (this._wheres.Count > 0)
			{
				// For example, AddWhere("a = ?", 1) then AddWhere("b IN (?,?)", 2, 3) gives "
				// WHERE ( a = ? AND b IN (?,?) )" with parameters [1, 2, 3].
				whereString = " WHERE" + SqlExpressionCompiler.And(this._wheres.Select(w => w.Condition).ToArray());
				foreach (var wp in this._wheres)
				{
					if (wp.Parameters.Any())
					{
						whereParams = whereParams.Concat(wp.Parameters.ToList()).ToList();
					}
				}
			}

			var orderByString = "";
			if (orderBy.Count > 0)
			{
				orderByString = " ORDER BY " + string.Join(",", orderBy);
			}

			var limitString = "";
			if (this._limit != -1)
			{
				// An offset is emitted only when a limit is set, in the "offset, count" form;
				// limit 10 with offset 20 gives " LIMIT 20, 10".
				if (this._offset != -1)
				{
					limitString = " LIMIT " + this._offset + ", " + this._limit;
				}
				else
				{
					limitString = " LIMIT " + this._limit;
				}
			}

			return new SqlQuery(this._innerQuery + whereString + orderByString + limitString,
								whereParams);
		}
	}
}
