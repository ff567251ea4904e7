namespace Solvelin.Ace.UI
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using Lanralin.Core;
	using Lanralin.CoreClient;

	/// <summary>
	/// Illistonim Label that can be updated in real time
	/// </summary>
	[DisplayName("תווית נתונים")]
	public class LTRTLabel : LTLabel
	{
		/// <summary>
		/// Seconds a label stays highlighted after its last update.
		/// </summary>
		public const double HighlightTime = 5.0;

		private Lanralin.Core.ItemInfo m_Item;
		private Lanralin.Core.FieldInfo m_Field;

		private DateTime m_LastUpdate = DateTime.MinValue;

		bool m_Highlited = false;
		private RightToLeft m_RightToLeft = RightToLeft.Yes;

		DrawStyle m_Ds;
		object m_Value;
		StanceValue m_Stance;

		internal bool m_NeedRepaint;

		/// <summary>
		/// The item used to retreive the data
		/// </summary>
		[DefaultValue(null)]
		public Lanralin.Core.ItemInfo Item
		{
			get
			{
				return m_Item;
			}
			set
			{
				m_Item = value;
				UpdateParent(this, false);
			}
		}

		/// <summary>
		/// The fields that determines the data
		/// </summary>
		[DefaultValue(null)]
		public Lanralin.Core.FieldInfo Field
		{
			get
			{
				return m_Field;
			}
			set
			{
				m_Field = value;
				UpdateParent(this, false);
			}
		}

		public object Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				// This is reference equality, so boxed values that are equal but distinct still
				// mark a repaint.
				if(m_Value == value)
				{
					return;
				}
				m_Value = value;
				m_NeedRepaint = true;
			}
		}

		/// <summary>
		/// Controls the string alignment of the text
		/// </summary>
		public RightToLeft RightToLeft
		{
			get
			{
				return m_RightToLeft;
			}
			set
			{
				if (m_RightToLeft == value)
				{
					return;
				}
				m_RightToLeft = value;
				ForceNeedRepaint();
			}
		}

		/// <summary>
		/// Override of paint with highlight and updated data
		/// </summary>
		/// <param name="e">The paint args from the system</param>
		public override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
            if (Field == null)
                return;

            if (m_Ds != null)
            {
                AceSkinManager.DrawTextWithStyle(
                                     e.Graphics,
                                     this.m_Value,
                                     Rectangle.Round(this.TextBounds),
                                     Field.Formatter,
                                     m_Ds,
                                     RightToLeft,
                                     StringAlignment.Center);
            }
			// Cleared after drawing so the timer tick requests a redraw only after new changes.
			m_NeedRepaint = false;
		}

		public bool NeedRepaint
		{
			get
			{
				return m_NeedRepaint;
			}
		}

		internal void ForceNeedRepaint()
		{
			m_NeedRepaint = true;
		}

		public void UpdateDrawingParams(AceRTControlBase aceControl)
		{
			if (LTParent == null)
			{
				return;
			}

            if (Field == null || Item == null)
            {
                return;
            }
			// The highlight lasts 5 seconds after the last update. Nothing happens until that
			// state flips, so the style is fetched only on a change.
			bool bShouldHighlight = m_LastUpdate.AddSeconds(HighlightTime) > DateTime.Now;
			if (bShouldHighlight == m_Highlited)
			{
				return;
			}

			if(!bShouldHighlight && m_Highlited)
			{
				m_NeedRepaint = true;
				m_Highlited = false;
			}
			try
			{
                // this must now cause a repaint so "base" is avaliable
                m_NeedRepaint = true;

				if (m_Highlited)
				{
					m_LastUpdate = DateTime.Now;
				}
				string dsName = m_Highlited ? "Highlight" : "RTLabel";
                // Re-fetches the style for the current state, which is normally "RTLabel" after a
                // highlight expires, keeping the stance-specific variant.
                m_Ds = aceControl.GetDrawStyle(
                        dsName,
                        this.Field,
						m_Stance.StyleString()
                        
                        );
                Font f = m_Ds.Font;


			}
			catch (Exception x)
			{
				Lanralin.Logger.WriteException(x, "Failure while calling UpdateDrawingParams");
			}
		}

		public void UpdateAndHighlight(AceRTControlBase AceParentControl, ClusterCellUpdate cu)
		{
			if (LTParent == null)
			{
				return;
			}

			if (Field == null || Item == null)
			{
				return;
			}

			// Value is set directly, bypassing the Value setter, and a repaint is always forced
			// here.
			this.m_Value = cu.Value;
			this.m_Stance = cu.Stance;

			m_Ds = AceParentControl.GetDrawStyle(
					"Highlight",
					Field,
					m_Stance.StyleString());

			m_LastUpdate = DateTime.Now;
			m_Highlited = true;
			m_NeedRepaint = true;
		}

		/// <summary>
		/// Label hit test
		/// </summary>
		/// <param name="p">mouse location</param>
		/// <returns>true if the location is in the UI space of the label</returns>
		public bool Contains(Point p)
		{
			// Location is parent-relative but converted through this label, so the result depends
			// on how PointToScreen resolves for LT controls. The bounds include the right and
			// bottom edges.
			Point lbp = PointToScreen(Location);
			if (p.X >= lbp.X && p.X <= lbp.X + Width &&
					 p.Y >= lbp.Y && p.Y <= lbp.Y + Height)
			{
				return true;
			}
			return false;
		}
	}
}
