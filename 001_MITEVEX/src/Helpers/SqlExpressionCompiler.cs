namespace MITEVEX.Helpers
{
	using System;
	using System.Linq;

	/// <summary>
	/// Builds SQL fragments with "?" placeholders; the caller binds one value per placeholder, in
	/// order. The column text is pasted in verbatim.
	/// </summary>
	public static class SqlExpressionCompiler
	{
		public static string Contains(string value)
		{
			return " ( instr(" + value + ",?) > 0 )";
		}

		public static string Equal(string value)
		{
			return " ( " + value + " = ? )";
		}

		public static string NotEqual(string value)
		{
			return " ( " + value + " != ? )";
		}

		public static string LowerThan(string value1)
		{
			return " ( " + value1 + " < ? )";
		}

		public static string LowerOrEqualsThan(string value1)
		{
			return " ( " + value1 + " <= ? )";
		}

		public static string GreaterThan(string value1)
		{
			return " ( " + value1 + " > ? )";
		}

		public static string GreaterOrEqualsThan(string value1)
		{
			return " ( " + value1 + " >= ? )";
		}

		/// <summary>
		/// numberOfParams placeholders, e.g. 3 gives "NOT IN (?,?,?)". Zero yields "NOT IN ()".
		/// </summary>
		public static string NotIn(string value, int numberOfParams)
		{
			return " ( " + value + " NOT IN (" + _createBindableParams(numberOfParams) + ") )";
		}

		public static string In(string value, int numberOfParams)
		{
			return " ( " + value + " IN (" + _createBindableParams(numberOfParams) + ") )";
		}

		public static string IsNull(string value)
		{
			return " ( " + value + " IS NULL )";
		}

		public static string IsNotNull(string value)
		{
			return " ( " + value + " IS NOT NULL )";
		}

		public static string ToLower(string value)
		{
			return " (lower(" + value + "))";
		}

		/// <summary>
		/// Wraps the joined terms in parentheses so an OR inside one term cannot bind to its
		/// neighbours.
		/// </summary>
		public static string And(params string[] expressions)
		{
			return " ( " + string.Join(" AND ", expressions) + " )";
		}

		public static string Or(params string[] expressions)
		{
			return " ( " + string.Join(" OR ", expressions) + " )";
		}

		/// <summary>
		/// For example, 3 gives "?,?,?". A negative count throws when the array is created.
		/// </summary>
		private static string _createBindableParams(int numberParams)
		{
			var result = new String[numberParams];

			for (var i = 0; i < numberParams; i++)
			{
				result[i] = "?";
			}

			return string.Join(",", result);
		}
	}
}
