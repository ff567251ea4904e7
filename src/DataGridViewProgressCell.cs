/*
 * Draws a horizontal progress bar with optional centred text inside a grid cell, driven by a
 * ProgressInfo value. The cell is an image cell whose formatted value is always a tiny blank
 * bitmap. Paint has the base class draw background and borders without its image, then fills a bar
 * from the value-to-total ratio and draws percent, raw value or no text over it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Represent a cell that contain progress bar in a dataGridView
    /// </summary>
    internal class DataGridViewProgressCell : DataGridViewImageCell
    {
        /// <summary>
        /// One 1x1 32bpp ARGB bitmap is shared by every cell of this type.
        /// </summary>
        static DataGridViewProgressCell()
        {
            //
            // Create an empty image table
            //
            emptyImage = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        }

        public DataGridViewProgressCell()
        {
            this.ValueType = typeof(Int32);
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            // Returning the blank bitmap for every value keeps the base image cell from trying to
            // format the ProgressInfo itself.
            return emptyImage;
        }

        protected override void Paint(Graphics g, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // Suppress the DataGridViewPaintParts.ContentForeground flag
            // in the call to the base class's Paint method to suppress
            // the default painting of an image.
            DataGridViewPaintParts partsToPaint = paintParts & ~DataGridViewPaintParts.ContentForeground;
            

            // Draw the progress bar.
            // Set default values.
            ProgressInfo nowOfTotal = value as ProgressInfo;
            // Without a ProgressInfo the cell shows 0 of 100 in percent mode, which draws no bar.
            decimal val = 0.0M;
            decimal total = 100.0M;
            ProgressInfo.TextDisplayKind kind = ProgressInfo.TextDisplayKind.Percent;
            if (nowOfTotal != null)
            {
                val = nowOfTotal.Value;
                total = nowOfTotal.Total;
                kind = nowOfTotal.Kind;
                // The tooltip is set only when Total is nonzero. For example, 1 of 4 becomes
                // '25%'.
                if (nowOfTotal.Total != 0)
                    this.ToolTipText = (nowOfTotal.Value / nowOfTotal.Total).ToString("0%");
            }
            decimal progressVal = 0.0M;
            // A zero or negative total leaves the ratio at 0, so there is no division by zero and
            // no bar is drawn.
            if (total > 0.0M)
                progressVal = val / total;

            Brush foreColorBrush = new SolidBrush(cellStyle.ForeColor);
            base.Paint(g, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, partsToPaint);
            // offsetX and offsetY are used to get the progress bar exactly in the middle of the cell
            int offsetX = 0;
            int offsetY = 0;
            string displayText = String.Empty;
            switch (kind)
            {
                case ProgressInfo.TextDisplayKind.Percent:
                    // Decimal rounding goes to even: 37 of 80 gives 46.25 and shows '46%', while a
                    // ratio of 0.125 gives 12.5 and shows '12%'.
                    decimal percent = Math.Round(progressVal * 100);
                    displayText = percent.ToString() + "%";
                    break;
                case ProgressInfo.TextDisplayKind.Value:
                    displayText = String.Format("{0:F0}", val);
                    break;
                default:
                case ProgressInfo.TextDisplayKind.None:
                    break;
            }
            // The text starts half its measured width to the left of the cell's horizontal centre.
            float startX = cellBounds.X + (cellBounds.Width / 2);
            startX -= g.MeasureString(displayText, cellStyle.Font).Width / 2.0f;
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;

            if (progressVal > 0)
            {
                // Bar width is the ratio times the cell width, rounded by Convert.ToInt32 to the
                // nearest even on ties. For example, 0.4625 of a 120-pixel cell is 55.5, drawn as
                // 56.
                g.FillRectangle(
                    foreColorBrush,
                    cellBounds.X + offsetX,
                    cellBounds.Y + offsetY,
                    Convert.ToInt32(progressVal * (cellBounds.Width - (offsetX * 2))),
                    cellBounds.Height - (offsetY * 2));
                g.DrawString(displayText, cellStyle.Font, new SolidBrush(Color.Black), startX, cellBounds.Y + (cellBounds.Height / 2), sf);
            }
            else
            {
                // With no progress the text sits 2 pixels below the top and is drawn only when the
                // grid has a current row. It uses the selection colour on that row and black on
                // the others.
                if (this.DataGridView.CurrentRow != null)
                {
                    if (this.DataGridView.CurrentRow.Index == rowIndex)
                    {
                        g.DrawString(displayText, cellStyle.Font, new SolidBrush(cellStyle.SelectionForeColor), startX, (cellBounds.Y + 2));
                    }
                    else
                    {
                        g.DrawString(displayText, cellStyle.Font, new SolidBrush(Color.Black), startX, (cellBounds.Y + 2));
                    }
                }
            }

        }
        private static Image emptyImage;
    }
}
