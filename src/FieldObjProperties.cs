/*
 * Exposes one field's column metadata as string properties, where Format and Context read from the
 * column but write through the owning control. Each getter returns an empty string when no column
 * is set, and both setters do nothing without a control, so either may be missing. ToString yields
 * the symbol.
 */
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
	public class FieldObjProperties
	{
		protected IFieldObjPropertiesControl m_Ctrl;
		protected Lanralin.Core.FieldInfo m_Column;

		public FieldObjProperties(IFieldObjPropertiesControl ctrl, Lanralin.Core.FieldInfo fi)
		{
			m_Ctrl = ctrl;
			m_Column = fi;
		}

		public string Symbol
		{
			get
			{
				if (m_Column == null) return "";
				return m_Column.FullSymbol;
			}
		}

		public string DataType
		{
			get
			{
				if (m_Column == null) return string.Empty;
				return m_Column.DataTypeString;
			}
		}

		public string Name
		{
			get
			{
				if (m_Column == null) return string.Empty;
				return m_Column.Name;
			}
		}

		public string Source
		{
			get
			{
				if (m_Column == null) return string.Empty;
				return m_Column.Source;
			}
		}

		public virtual string Format
		{
			get
			{
				if (m_Column == null || m_Column.Formatter == null)
					return "";

				return m_Column.Formatter.FormatString;
			}
			set
			{
				// The value is not stored here; the getter reads it back from the column.
				if (m_Ctrl == null)
					return;

				m_Ctrl.SetFormat(m_Column, value);
			}
		}

		public virtual string Context
		{
			get
			{
				// Context must be non-null before GetContextString is called, otherwise the result
				// is empty.
				if (m_Column == null || m_Column.Context == null)
					return "";

				return m_Column.GetContextString();
			}
			set
			{
				if (m_Ctrl == null)
					return;

				m_Ctrl.SetContext(m_Column, value);
			}
		}

		public override string ToString()
		{
			return Symbol;
		}
	}
}
