/*
 * Builds SQL condition fragments as strings. Each helper wraps a column name in a parenthesised
 * test with ? placeholders, and And/Or combine fragments. Callers must bind one value per ? in
 * left-to-right order.
 */
namespace MITEVEX.Helpers
{
	using System;
	using System.Linq;

	public static class SqlExpressionCompiler
	{
		public static string Contains(string column)
		{
			// instr makes this a substring test that takes one bound value.
			return " ( instr(" + column + ",?) > 0 )";
		}

		public static string Equal(string column)
		{
			return " ( " + column + " = ? )";
		}

		public static string NotEqual(string column)
		{
			return " ( " + column + " != ? )";
		}

		public static string LowerThan(string column)
		{
			return " ( " + column + " < ? )";
		}

		public static string LowerOrEqualsThan(string column)
		{
			return " ( " + column + " <= ? )";
		}

		public static string GreaterThan(string column)
		{
			return " ( " + column + " > ? )";
		}

		public static string GreaterOrEqualsThan(string column)
		{
			return " ( " + column + " >= ? )";
		}

		/// <summary>
		/// numberOfParams sets how many placeholders the list gets; for example NotIn("id", 2)
		/// gives " ( id NOT IN (?,?) )".
		/// </summary>
		public static string NotIn(string column, int numberOfParams)
		{
			return " ( " + column + " NOT IN (" + _createBindableParams(numberOfParams) + ") )";
		}

		public static string In(string column, int numberOfParams)
		{
			return " ( " + column + " IN (" + _createBindableParams(numberOfParams) + ") )";
		}

		public static string IsNull(string column)
		{
			return " ( " + column + " IS NULL )";
		}

		public static string IsNotNull(string column)
		{
			return " ( " + column + " IS NOT NULL )";
		}

		public static string ToLower(string column)
		{
			// Returns a value expression rather than a condition, so its result can be passed as
			// the column argument of the other helpers.
			return " (lower(" + column + "))";
		}

		public static string And(params string[] expressions)
		{
			// The surrounding parentheses let the result nest inside another And or Or. An empty
			// array gives " (  )".
			return " ( " + string.Join(" AND ", expressions) + " )";
		}

		public static string Or(params string[] expressions)
		{
			return " ( " + string.Join(" OR ", expressions) + " )";
		}

		private static string _createBindableParams(int numberParams)
		{
			// A count of zero yields an empty placeholder list, and a negative count throws when
			// the array is allocated.
			var result = new String[numberParams];

			for (var i = 0; i < numberParams; i++)
			{
				result[i] = "?";
			}

			return string.Join(",", result);
		}
	}
}
