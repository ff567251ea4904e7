/*
 * Turns filter and computed-field text into an expression tree, evaluates that tree against field
 * values, and prints it back as text. FCLexer holds a single read position that every read call
 * advances, and Peek puts it back afterwards. ExpNode.Parse is a recursive descent: one level per
 * entry of s_Levels, then unary operators, then primaries. Evaluate asks a callback for each field
 * value and turns it into a double, bool or string, or into null when the value is missing.
 * ToString adds parentheses only where precedence needs them, so printed text parses back to the
 * same tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanralin.Core
{
	public enum FCTokenKind
	{
		End,
		Word,
		String,
		Bracket,
		Punct
	}

	public class FCToken
	{
		public FCToken(FCTokenKind kind, string text, int pos)
		{
			Kind = kind;
			Text = text;
			Position = pos;
		}

		public FCTokenKind Kind { get; private set; }
		public string Text { get; private set; }
		public int Position { get; private set; }

		public bool Is(string punctOrWord)
		{
			return (Kind == FCTokenKind.Punct || Kind == FCTokenKind.Word) &&
				string.Equals(Text, punctOrWord, StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString()
		{
			return Kind == FCTokenKind.End ? "end of text" : "'" + Text + "'";
		}
	}

	/// <summary>
	/// Splits cluster text into words (symbols, numbers, keywords), quoted strings, "[...]"
	/// header blocks and punctuation.
	/// </summary>
	public class FCLexer
	{
		/// <summary>
		/// These are tried before any single character, so "&gt;=" comes out as one token and not
		/// as "&gt;" then "=".
		/// </summary>
		static readonly string[] s_TwoChar = { "$&", "$+", ">=", "<=", "!=", "<>" };
		readonly string m_Text;
		int m_Pos;

		public FCLexer(string text)
		{
			m_Text = text ?? string.Empty;
		}

		public static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '#' || c == '^' || c == '\'' || c == '$';
		}

		public FCToken Peek()
		{
			// Next changes nothing except m_Pos, so restoring it makes Peek a pure look-ahead.
			int save = m_Pos;
			FCToken t = Next();
			m_Pos = save;
			return t;
		}

		public FCToken Next()
		{
			while (m_Pos < m_Text.Length && char.IsWhiteSpace(m_Text[m_Pos]))
				m_Pos++;
			int start = m_Pos;
			if (m_Pos >= m_Text.Length)
				return new FCToken(FCTokenKind.End, string.Empty, start);

			char c = m_Text[m_Pos];
			foreach (string two in s_TwoChar)
			{
				if (string.CompareOrdinal(m_Text, m_Pos, two, 0, 2) == 0)
				{
					m_Pos += 2;
					return new FCToken(FCTokenKind.Punct, two, start);
				}
			}
			if (c == '"')
			{
				// There are no escapes: the string ends at the next quote. Text leaves out the
				// quotes, and Position is the index of the opening quote.
				int end = m_Text.IndexOf('"', m_Pos + 1);
				if (end < 0)
					throw new FormatException("unterminated string at " + start);
				m_Pos = end + 1;
				return new FCToken(FCTokenKind.String, m_Text.Substring(start + 1, end - start - 1), start);
			}
			if (c == '[')
			{
				// The token runs to the first ']' and keeps both brackets. For example, "[a b]"
				// gives Text "[a b]".
				int end = m_Text.IndexOf(']', m_Pos);
				if (end < 0)
					throw new FormatException("unterminated [ at " + start);
				m_Pos = end + 1;
				return new FCToken(FCTokenKind.Bracket, m_Text.Substring(start, end - start + 1), start);
			}
			if (IsWordChar(c))
			{
				while (m_Pos < m_Text.Length && IsWordChar(m_Text[m_Pos]))
					m_Pos++;
				return new FCToken(FCTokenKind.Word, m_Text.Substring(start, m_Pos - start), start);
			}
			// Any other character becomes a one-character Punct, such as "(", "," or ":".
			m_Pos++;
			return new FCToken(FCTokenKind.Punct, c.ToString(), start);
		}

		/// <summary>
		/// The token is consumed even when it does not match and the method throws.
		/// </summary>
		public FCToken Expect(string text)
		{
			FCToken t = Next();
			if (!t.Is(text))
				throw new FormatException(string.Format("expected '{0}' but found {1} at {2}", text, t, t.Position));
			return t;
		}

		/// <summary>
		/// Unlike Expect, this consumes the token only when it matches.
		/// </summary>
		public bool Accept(string text)
		{
			if (!Peek().Is(text))
				return false;
			Next();
			return true;
		}

		/// <summary>
		/// Reads raw text up to (not including) the first of the stop characters.
		/// </summary>
		public string ReadUntil(params char[] stops)
		{
			// Raw text with no tokenizing. The stop character stays unread for the next Next call.
			// With no stop found, it reads to the end.
			int end = m_Text.IndexOfAny(stops, m_Pos);
			if (end < 0)
				end = m_Text.Length;
			string s = m_Text.Substring(m_Pos, end - m_Pos);
			m_Pos = end;
			return s.Trim();
		}
	}

	public enum ExpNodeKind
	{
		Number,
		String,
		Field,
		Unary,
		Binary,
		Call
	}

	/// <summary>
	/// An expression over field values, as used by cluster filters ("where last > 100 and
	/// percentchange &lt; 0") and by computed fields.
	/// </summary>
	public class ExpNode
	{
		/// <summary>
		/// The array index is the precedence. Index 0 ("or") binds loosest and the last row ("*",
		/// "/") binds tightest.
		/// </summary>
		static readonly string[][] s_Levels =
		{
			new[] { "or" },
			new[] { "and" },
			new[] { ">", "<", ">=", "<=", "=", "!=", "<>" },
			new[] { "+", "-" },
			new[] { "*", "/" }
		};

		public ExpNode(ExpNodeKind kind, string text, params ExpNode[] children)
		{
			Kind = kind;
			Text = text;
			Children = children ?? new ExpNode[0];
		}

		public ExpNodeKind Kind { get; private set; }
		/// <summary>
		/// The number, string, field symbol, operator or function name.
		/// </summary>
		public string Text { get; private set; }
		public ExpNode[] Children { get; private set; }

		/// <summary>
		/// Parses a whole expression from text.
		/// </summary>
		public static ExpNode Parse(string text)
		{
			FCLexer lx = new FCLexer(text);
			ExpNode n = Parse(lx);
			// The whole text must be used up. Parse(FCLexer) instead leaves the remaining tokens
			// to the caller.
			if (lx.Peek().Kind != FCTokenKind.End)
				throw new FormatException("unexpected " + lx.Peek() + " in expression");
			return n;
		}

		/// <summary>
		/// Parses an expression and stops before a token that cannot continue it.
		/// </summary>
		public static ExpNode Parse(FCLexer lx)
		{
			return ParseLevel(lx, 0);
		}

		/// <summary>
		/// Returns -1 for any non-operator, which ends the loop at every level.
		/// </summary>
		static int LevelOf(FCToken t)
		{
			for (int i = 0; i < s_Levels.Length; i++)
				foreach (string op in s_Levels[i])
					if (t.Is(op))
						return i;
			return -1;
		}

		static ExpNode ParseLevel(FCLexer lx, int level)
		{
			if (level == s_Levels.Length)
				return ParseUnary(lx);
			// Each pass folds the new operand into left, so "a - b - c" becomes (a - b) - c.
			ExpNode left = ParseLevel(lx, level + 1);
			while (true)
			{
				FCToken t = lx.Peek();
				if (LevelOf(t) != level)
					return left;
				lx.Next();
				string op = t.Text.ToLowerInvariant();
				// "<>" is stored as "!=". "==" is also accepted: the lexer returns two "=" tokens,
				// and the second is skipped.
				if (op == "<>")
					op = "!=";
				if (op == "=" && lx.Peek().Is("="))
					lx.Next();
				left = new ExpNode(ExpNodeKind.Binary, op, left, ParseLevel(lx, level + 1));
			}
		}

		static ExpNode ParseUnary(FCLexer lx)
		{
			FCToken t = lx.Peek();
			// This recurses, so "- - x" nests two minus nodes. "not" and "!" both become "not".
			// "!=" never reaches here because the lexer matches it first.
			if (t.Is("-") || t.Is("not") || t.Is("!"))
			{
				lx.Next();
				return new ExpNode(ExpNodeKind.Unary, t.Is("-") ? "-" : "not", ParseUnary(lx));
			}
			return ParsePrimary(lx);
		}

		static ExpNode ParsePrimary(FCLexer lx)
		{
			FCToken t = lx.Next();
			if (t.Kind == FCTokenKind.String)
				return new ExpNode(ExpNodeKind.String, t.Text);
			if (t.Is("("))
			{
				ExpNode inner = Parse(lx);
				lx.Expect(")");
				return inner;
			}
			if (t.Kind != FCTokenKind.Word)
				throw new FormatException("unexpected " + t + " in expression at " + t.Position);
			double d;
			// A word is a number only if it parses and starts with a digit. "12.5" and "1e3" are
			// numbers, while "NaN" or ".5" fall through to a field.
			if (double.TryParse(t.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && char.IsDigit(t.Text[0]))
				return new ExpNode(ExpNodeKind.Number, t.Text);
			// A word directly followed by "(" is a call, and its name is lower-cased. An unknown
			// name is only rejected when the call is evaluated.
			if (lx.Peek().Is("("))
			{
				lx.Next();
				var args = new List<ExpNode>();
				if (!lx.Accept(")"))
				{
					do
						args.Add(Parse(lx));
					while (lx.Accept(","));
					lx.Expect(")");
				}
				return new ExpNode(ExpNodeKind.Call, t.Text.ToLowerInvariant(), args.ToArray());
			}
			string sym = t.Text;
			// A word, a ':' and the next token are joined into one field symbol. For example, "a :
			// b" gives "a:b".
			if (lx.Peek().Is(":"))
			{
				lx.Next();
				sym += ":" + lx.Next().Text;
			}
			return new ExpNode(ExpNodeKind.Field, sym);
		}

		/// <summary>
		/// Evaluates with field values from the callback (numbers as double, text as string).
		/// Comparisons and logic give bool; a missing value gives null and the node's result is null.
		/// </summary>
		public object Evaluate(Func<string, object> fieldValue)
		{
			switch (Kind)
			{
				case ExpNodeKind.Number:
					return double.Parse(Text, CultureInfo.InvariantCulture);
				case ExpNodeKind.String:
					return Text;
				case ExpNodeKind.Field:
					return Normalize(fieldValue(Text));
				case ExpNodeKind.Unary:
					{
						object v = Children[0].Evaluate(fieldValue);
						if (v == null)
							return null;
						// Any value that is not bool true gives true, so "not 5" is true. Null was
						// already returned above.
						if (Text == "not")
							return !(v is bool && (bool)v);
						// Minus on a string or bool gives null.
						return v is double ? (object)(-(double)v) : null;
					}
				case ExpNodeKind.Call:
					return EvaluateCall(fieldValue);
				default:
					return EvaluateBinary(fieldValue);
			}
		}

		public bool IsTrue(Func<string, object> fieldValue)
		{
			object v = Evaluate(fieldValue);
			return v is bool && (bool)v;
		}

		static object Normalize(object v)
		{
			// Core errors, whether a CoreError object or "!name!" text, count as missing. DateTime
			// becomes its OLE Automation date, and other convertibles such as int or decimal
			// become double.
			if (v == null || CoreResult.IsCoreError(v))
				return null;
			if (v is double || v is bool || v is string)
				return v;
			if (v is DateTime)
				return ((DateTime)v).ToOADate();
			if (v is IConvertible)
				return Convert.ToDouble(v, CultureInfo.InvariantCulture);
			return v.ToString();
		}

		object EvaluateCall(Func<string, object> fieldValue)
		{
			// A single non-double argument, null included, makes the whole call null.
			var args = new List<double>();
			foreach (ExpNode c in Children)
			{
				object v = c.Evaluate(fieldValue);
				if (!(v is double))
					return null;
				args.Add((double)v);
			}
			switch (Text)
			{
				// A wrong argument count gives null: abs takes 1, min and max take at least 1, and
				// round takes exactly 2, with the digit count truncated to int.
				case "abs": return args.Count == 1 ? (object)Math.Abs(args[0]) : null;
				case "min": return args.Count > 0 ? (object)args.Min() : null;
				case "max": return args.Count > 0 ? (object)args.Max() : null;
				case "round": return args.Count == 2 ? (object)Math.Round(args[0], (int)args[1]) : null;
				default: throw new FormatException("unknown function " + Text);
			}
		}

		object EvaluateBinary(Func<string, object> fieldValue)
		{
			object a = Children[0].Evaluate(fieldValue);
			// Short-circuit: for "and", a left side that is not true gives false, or null if the
			// left is missing, and the right side is never evaluated. For example, "1 and x" gives
			// false.
			if (Text == "and" && !(a is bool && (bool)a))
				return a == null ? null : (object)false;
			if (Text == "or" && a is bool && (bool)a)
				return true;
			object b = Children[1].Evaluate(fieldValue);
			if (Text == "and" || Text == "or")
				return b is bool ? b : null;
			if (a == null || b == null)
				return null;
			if (a is double && b is double)
			{
				double x = (double)a, y = (double)b;
				switch (Text)
				{
					case "+": return x + y;
					case "-": return x - y;
					case "*": return x * y;
					// Division by zero gives null, not infinity.
					case "/": return y == 0 ? null : (object)(x / y);
					default: return Compare(x.CompareTo(y));
				}
			}
			// Mixed or text operands are compared as text, ignoring case. For example, 5 > "abc"
			// compares "5" with "abc". Arithmetic on text falls to Compare's default and gives
			// null.
			return Compare(string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture),
				Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Maps the sign of a comparison result to the operator's bool. Any operator that is not a
		/// comparison gives null.
		/// </summary>
		object Compare(int c)
		{
			switch (Text)
			{
				case ">": return c > 0;
				case "<": return c < 0;
				case ">=": return c >= 0;
				case "<=": return c <= 0;
				case "=": return c == 0;
				case "!=": return c != 0;
				default: return null;
			}
		}


		/// <summary>
		/// Nodes that are not binary report int.MaxValue, so they are never put in parentheses.
		/// </summary>
		int Precedence
		{
			get
			{
				if (Kind != ExpNodeKind.Binary)
					return int.MaxValue;
				for (int i = 0; i < s_Levels.Length; i++)
					if (Array.IndexOf(s_Levels[i], Text) >= 0)
						return i;
				return int.MaxValue;
			}
		}

		public override string ToString()
		{
			switch (Kind)
			{
				case ExpNodeKind.String:
					return "\"" + Text + "\"";
				case ExpNodeKind.Unary:
					// Any binary child is put in parentheses, for example "-(a + b)". "!" prints
					// as "not".
					return Text == "-" ? "-" + Wrap(Children[0], int.MaxValue) : "not " + Wrap(Children[0], int.MaxValue);
				case ExpNodeKind.Call:
					var sb = new StringBuilder(Text).Append('(');
					for (int i = 0; i < Children.Length; i++)
						sb.Append(i > 0 ? "," : string.Empty).Append(Children[i]);
					return sb.Append(')').ToString();
				case ExpNodeKind.Binary:
					int p = Precedence;
					// The right child needs p + 1 so that a same-level right operand gets
					// parentheses. a - (b - c) prints as "a - (b - c)", while (a - b) - c prints
					// as "a - b - c", matching the left-associative parse.
					return Wrap(Children[0], p) + " " + Text + " " + Wrap(Children[1], p + 1);
				default:
					return Text;
			}
		}

		static string Wrap(ExpNode n, int minPrecedence)
		{
			string s = n.ToString();
			return n.Precedence < minPrecedence ? "(" + s + ")" : s;
		}
	}
}
