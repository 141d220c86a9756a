/*
 * Checks that SqlQueryBuilder drops an empty condition together with its value, keeps the
 * conditions and their bound values in the order they were added, writes a repeated ORDER BY
 * column once, and puts the offset before the limit.
 */
using MITEVEX.Helpers;
using Xunit;

namespace MITEVEX.Tests
{
    public class SqlQueryBuilderTests
    {
        [Fact]
        public void BuildJoinsConditionsAndBindsTheirValuesInOrder()
        {
            var builder = new SqlQueryBuilder("SELECT * FROM Instrument");
            builder.AddWhere(SqlExpressionCompiler.Equal("Site"), "Lyon");
            builder.AddWhere("", "dropped");
            builder.AddWhere(SqlExpressionCompiler.Contains("Marquage"), "M1");
            builder.AddOrderBy("Marquage");
            builder.AddOrderBy("Marquage");
            builder.SetLimit(20);
            builder.SetOffset(40);

            var query = builder.Build();

            Assert.Equal(new object[] { "Lyon", "M1" }, query.Params);
            Assert.StartsWith("SELECT * FROM Instrument WHERE", query.Query);
            Assert.True(query.Query.IndexOf("Site") < query.Query.IndexOf("instr(Marquage"));
            // SetOffset(40) and SetLimit(20) come out as LIMIT 40, 20.
            Assert.EndsWith(" ORDER BY Marquage LIMIT 40, 20", query.Query);
        }
    }
}
