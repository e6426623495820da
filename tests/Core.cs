/*
 * Unit tests, run with xUnit, for SDK helpers: JSON round trips, formula strings with named
 * arguments, a delegate extension that merges handler results, and a duration formatter. Each
 * asserts exact outputs, so the numbers double as worked examples.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Tools;
using Xunit;

namespace Tests
{
    public class Core
    {
        [Fact]
        public void SaveShapedJsonRoundTrips()
        {
            // Covers an escaped quote and newline, a fraction, a bool, a null and a nested array,
            // so one round trip exercises each value kind.
            var save = new JsonObject
            {
                { "v", 3 }, { "name", "Town \"A\"\n" }, { "ratio", 0.25 }, { "on", true }, { "none", null },
                { "items", new JsonArray { new JsonObject { { "id", 7 }, { "c", -2 } }, "x" } },
            };
            var back = JsonObject.FromJson(save.ToJson());
            Assert.Equal(3, back.Get("v", 0));
            Assert.Equal("Town \"A\"\n", back.Get("name", ""));
            Assert.Equal(0.25, back.Get("ratio", 0.0));
            Assert.True(back.Get("on", false));
            Assert.Null(back["none"]);
            var items = (JsonArray)back["items"];
            Assert.Equal(-2, JSONHelper.Get(items[0] as JsonObject, "c", 0));
            Assert.Equal("x", items[1]);
            Assert.Equal(5, back.Get("missing", 5));
            Assert.Equal(save.ToJson(), back.ToJson());
        }

        [Fact]
        public void ExpressionEvaluatesTheGamesFormulas()
        {
            // C = 2 gives 60 + 120 = 180, under the cap; C = 1000 gives 60060, so min caps it at
            // 18000.
            Assert.Equal(180, new Expression("min(60 + C*60, 18000)").Evaluate(new Expression.Arg("C", 2)));
            Assert.Equal(18000, new Expression("min(60 + C*60, 18000)").EvaluateToInt(Expression.Arg.Make("C", 1000)));
            Assert.Equal(50 + 25 * (1 * 3 + Math.Pow(2, 1.3)), new Expression("50 + 25*(R*3+L^1.3)").Evaluate(new Expression.Arg("R", 1), new Expression.Arg("L", 2)), 6);
            Assert.False(new Expression("").IsDefined());
        }

        [Fact]
        public void ExecuteCombinesHandlersByMode()
        {
            // With no handlers, the third argument is what Execute returns.
            Func<int, bool> handlers = null;
            Assert.True(handlers.Execute(1, Extensions.FuncMode.All, true));
            Assert.False(handlers.Execute(1, Extensions.FuncMode.Any, false));
            handlers += x => x > 0;
            handlers += x => x > 5;
            // For x = 3 only the first handler passes, so All fails and Any succeeds.
            Assert.False(handlers.Execute(3, Extensions.FuncMode.All, true));
            Assert.True(handlers.Execute(3, Extensions.FuncMode.Any, false));
            Assert.False(handlers.Execute(3));
            var calls = new List<int>();
            Action<int> action = calls.Add;
            action.Execute(4);
            Assert.Equal(new[] { 4 }, calls);
        }

        [Fact]
        public void SecToTimeShowsTheTwoLargestUnits()
        {
            Launch.Boot();
            // 3725 s is 1 h 2 min 5 s; only the two largest units show, so the seconds drop.
            Assert.Equal("1h 2m", Clocks.SecToTime(3725));
            Assert.Equal("2d 0h", Clocks.SecToTime(2 * 86400 + 59));
            Assert.Equal("45s", Clocks.SecToTime(45));
            Assert.Equal("01:02:05", Clocks.SecToTimeWithoutLetters(3725));
        }
    }
}
