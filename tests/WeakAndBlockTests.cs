using Xunit;

namespace Draveno.Cyrovel.Websbor.DalmeVia.Tests
{
    /// <summary>
    /// A run's weak or strict mode reaches every run of the shared grammar, and a bad numeric
    /// attribute keeps its control blocked.
    /// </summary>
    public class WeakAndBlockTests
    {
        private const string Column =
            "<current>" +
            "<cell section='1' row='1' column='1' value='10'/>" +
            "<cell section='1' row='2' column='1' value='4'/>" +
            "<cell section='1' row='3' column='1' value='6'/>" +
            "<cell section='1' row='4' column='1' value='1'/>" +
            "</current>";

        [Fact]
        public void EachRunKeepsItsOwnWeakOrStrictMode()
        {
            var table = Report.Table(Column);
            var rule = new Rule("{[1][*][1]} |>| 3", GrammarType.Control);
            // Weakly, a chain whose later link holds somewhere goes on to its earlier link.
            var chain = new Rule("20 |<| {[1][*][1]} |<| 5", GrammarType.Control);

            Assert.Equal(RunResult.True, rule.Run(table, null, true));
            Assert.Equal(RunResult.False, rule.Run(table, null, false));
            Assert.Equal(RunResult.False, chain.Run(table, null, true));
        }

        [Fact]
        public void BadNumericAttributeKeepsTheControlBlocked()
        {
            var expression = Report.Control("rule", "{[1][1][1]} |<| 0", "precision", "x");

            Assert.Equal(Mode.Blocked, expression.Mode);
            Assert.True(expression.Run(Report.Table(Column)));
        }
    }
}
