using System;
using Core.Shared.Interfaces.Log;
using Core.Shared.Presentation.Models;
using Core.Shared.Translations;
using Core.Shared.Utilities.Log;
using Xunit;

namespace Core.Tools.LogViewer.Tests
{
    /// <summary>
    /// The expression grammar of filter, highlight and search.
    /// </summary>
    public sealed class ExpressionTests : LogTestBase
    {
        private LogModel Entry(string originator = "Service")
        {
            var logModel = LogModelFactory.Create(LogModelCache.GetIndex("/var/log/app.log"), DateTime.Now);
            logModel.OriginatorIndex = LogModelCache.GetIndex(originator);
            logModel.CategoryIndex = LogModelCache.GetIndex("Network");
            logModel.ClassNameIndex = LogModelCache.GetIndex("Connector");
            logModel.Audience = "User";
            logModel.Severity = Severity.Warning;
            logModel.ProcessId = 12;
            logModel.ThreadId = 7;
            logModel.AppendMessage("Connection lost");
            return logModel;
        }

        [Theory]
        [InlineData("[S]warn", true)]
        [InlineData("[S]Error", false)]
        [InlineData("[P]12", true)]
        [InlineData("[P]1", false)]
        [InlineData("[T]7", true)]
        [InlineData("[O]serv", true)]
        [InlineData("[C]NET", true)]
        [InlineData("[Cl]connector", true)]
        [InlineData("[A]use", true)]
        [InlineData("[M]lost", true)]
        [InlineData("[M]service", false)]
        [InlineData("[F]app.log", true)]
        [InlineData("SERVICE", true)]
        [InlineData("connector", true)]
        [InlineData("network", false)]
        public void EachTermKindComparesItsField(string expression, bool matches)
            => Assert.Equal(matches, LogModelUtils.CreateExpression(expression).Evaluate(Entry()));

        [Theory]
        [InlineData("!nothing & other", false)]
        [InlineData("lost | nothing & other", true)]
        [InlineData("(lost | nothing) & other", false)]
        [InlineData("!(lost & service)", false)]
        [InlineData("!!lost & ([S]warning | [S]error)", true)]
        public void NotBindsBeforeAndBeforeOr(string expression, bool matches)
            => Assert.Equal(matches, LogModelUtils.CreateExpression(expression).Evaluate(Entry()));

        [Fact]
        public void SelectedCellGivesTheTermOfItsColumn()
        {
            var cell = new SelectedCellModel { Header = Strings.string_Originator, Value = "A & B (x)" };
            var expression = LogModelUtils.CreateExpression(cell.ToExpression() + " & " + new SelectedCellModel { Header = Strings.string_Thread, Value = 7 }.ToExpression());

            Assert.True(expression.Evaluate(Entry("A & B (x)")));
            Assert.False(expression.Evaluate(Entry("A")));
        }
    }
}
