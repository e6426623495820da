// Stand-in for B83.ExpressionParser: a formula with named parameters, evaluated by the NCalc package with '^' read as power.
using System;
using System.Collections.Generic;

namespace B83.ExpressionParser
{
    public class Parameter
    {
        public string Name;
        public double Value;
    }

    public class Expression
    {
        public readonly Dictionary<string, Parameter> Parameters = new Dictionary<string, Parameter>();
        NCalc.Expression formula;

        public static Expression Parse(string text)
        {
            var e = new Expression { formula = new NCalc.Expression(text.Replace("^", "**"), NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions) };
            foreach (var name in e.formula.GetParameterNames()) e.Parameters[name] = new Parameter { Name = name };
            return e;
        }

        public double Value
        {
            get
            {
                foreach (var p in Parameters.Values) formula.Parameters[p.Name] = p.Value;
                return Convert.ToDouble(formula.Evaluate());
            }
        }
    }
}
