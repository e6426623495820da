/*
 * A serializable formula string evaluated with NCalc, plus default arguments stored alongside it.
 * Each Evaluate builds a fresh NCalc expression, rewrites ^ as ** for power, assigns arguments by
 * name in list order, and registers ceil and round. ExpressionArgumentAttribute attaches a name, a
 * sample value and a description to a field holding an Expression.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Expression {
	[Serializable]
	public struct Arg {
		public string Name;
		public double Value;

		public Arg(string _name, double _value) {
			this.Name = _name;
			this.Value = _value;
		}

		public static Arg Make(string _name, int _value) {
			return new Arg(_name, _value);
		}
	}

	[SerializeField] private string formula;
	[SerializeField] private List<Arg> savedArguments = new List<Arg>();

	public Expression(string _formula) {
		this.formula = _formula;
	}

	public IList<Arg> SavedArguments {
		get { return savedArguments; }
	}

	public bool IsDefined() {
		// A formula made only of whitespace also counts as undefined.
		return !string.IsNullOrEmpty(formula) && formula.Trim().Length > 0;
	}

	public double Evaluate(params Arg[] _args) {
		// Wraps the arguments as a single list.
		return Evaluate(new IList<Arg>[] { _args });
	}

	// later lists override the values of earlier ones
	public double Evaluate(params IList<Arg>[] _args) {
		var _expression = new NCalc.Expression(formula.Replace("^", "**"), NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
		foreach (IList<Arg> _list in _args) {
			// Null lists are skipped, and a name already set is overwritten by its value from a
			// later list.
			if (_list == null) continue;
			foreach (Arg _arg in _list) {
				_expression.Parameters[_arg.Name] = _arg.Value;
			}
		}
		_expression.Functions["ceil"] = _data => Math.Ceiling(Convert.ToDouble(_data.Evaluate(0)));
		// The optional second argument gives the number of decimal digits; Math.Round rounds
		// halves to even, so round(2.5) gives 2.
		_expression.Functions["round"] = _data => Math.Round(Convert.ToDouble(_data.Evaluate(0)), _data.Count > 1 ? Convert.ToInt32(_data.Evaluate(1)) : 0);
		return Convert.ToDouble(_expression.Evaluate());
	}

	public int EvaluateToInt(params Arg[] _args) {
		// Uses the same half-to-even rounding: 2.5 becomes 2 and 3.5 becomes 4.
		return (int)Math.Round(Evaluate(_args));
	}
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class ExpressionArgumentAttribute : Attribute {
	public readonly string Name;
	public readonly double Sample;
	public readonly string Description;

	public ExpressionArgumentAttribute(string _name, double _sample, string _description) {
		this.Name = _name;
		this.Sample = _sample;
		this.Description = _description;
	}
}
