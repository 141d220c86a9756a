/*
 * Holds a finished query string with its bound values; Params copies the stored list into a new
 * array on each read.
 */
using System.Collections.Generic;
using System.Linq;

namespace MITEVEX.Helpers
{
	public class SqlQuery
	{
		public string Query { get; set; }

		List<object> _params { get; set; }

		public SqlQuery(string query, List<object> args)
		{
			this.Query = query;
			this._params = args;
		}

		public object[] Params
		{
			get
			{
				return this._params.ToArray();
			}
		}

	}
}
