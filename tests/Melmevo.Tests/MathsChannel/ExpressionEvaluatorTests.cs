using System;
using System.Collections.Generic;
using Melmevo.MathsChannel;
using Xunit;

namespace Melmevo.Tests.MathsChannel
{
    public class ExpressionEvaluatorTests
    {
        [Fact]
        public void Evaluate_FunctionsVariablesAndConstants()
        {
            string speed = "Speed (km/h)".ToMathematicalExpressionFriendlyString();
            var channels = new Dictionary<string, double> { { speed, 10 }, { "A", 5 } };
            double result = new ExpressionEvaluator("Sin(30) * " + speed + " + Max(A, 2, 3) - Round(1.26, 1) + G").Evaluate(channels);
            Assert.Equal(0.5 * 10 + 5 - 1.3 + 9.81, result, 9);
        }

        [Fact]
        public void Evaluate_HexAndBitwiseOperators()
        {
            var channels = new Dictionary<string, double> { { "Flags", 0x35 } };
            Assert.Equal(21, new ExpressionEvaluator("(0x0F & Flags) << 2 | 1").Evaluate(channels));
        }

        [Fact]
        public void Evaluate_HexLiteralThatStartsALongerOne()
        {
            // 0x1 is also the start of 0x10: each literal is read on its own, 1 + 16.
            Assert.Equal(17, new ExpressionEvaluator("0x1 + 0x10").Evaluate(new Dictionary<string, double>()));
        }

        [Fact]
        public void FromMathematicalExpressionFriendlyString_DecodesUncachedName()
        {
            Assert.Equal("Lap (B) 1.5", "Lap_space__openbracket_B_closebracket__space_1_dot_5".FromMathematicalExpressionFriendlyString());
        }

        [Fact]
        public void Evaluate_UnbalancedExpression_Throws()
        {
            Assert.ThrowsAny<Exception>(() => new ExpressionEvaluator("Speed_kmh * (2 +").Evaluate(new Dictionary<string, double> { { "Speed_kmh", 1 } }));
        }
    }
}
