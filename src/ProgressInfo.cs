/*
 * Holds a progress value, total, colour and text kind, and sorts by the fraction it derives from
 * them.
 */
using System;
using System.Drawing;

namespace Solvelin.Ace.UI
{
	public class ProgressInfo : IComparable
	{
		public enum TextDisplayKind
		{
			None,
			Percent,
			Value
		}

		#region Fields
		private TextDisplayKind m_Kind;
		private decimal m_Value = 0.0m;
		private decimal m_Total = 100.0m;
		private Color m_Color = Color.FromArgb(163, 189, 242);
		#endregion

		public ProgressInfo()
		{
		}

		public decimal Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		public decimal Total
		{
			get { return m_Total; }
			set { m_Total = value; }
		}

		/// <summary>
		/// In Percent kind, Value is returned as is. Otherwise the result is Value over Total (30
		/// of 120 gives 0.25), or 0 when Total is zero or negative.
		/// </summary>
		public decimal Percent
		{
			get
			{
				if (m_Kind == TextDisplayKind.Percent) return m_Value;
				if (m_Total <= 0.0m) return 0.0m;
				return m_Value / m_Total;
			}
		}

		public TextDisplayKind Kind
		{
			get { return m_Kind; }
			set { m_Kind = value; }
		}

		public Color Color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		/// <summary>
		/// Orders by Percent; a null or non-ProgressInfo argument sorts before this one.
		/// </summary>
		public int CompareTo(object obj)
		{
			ProgressInfo other = obj as ProgressInfo;
			if (other == null) return 1;
			if (other.Percent < Percent) return 1;
			if (other.Percent > Percent) return -1;
			return 0;
		}
	}
}
