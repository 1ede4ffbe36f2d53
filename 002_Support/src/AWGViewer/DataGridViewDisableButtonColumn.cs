/*
 * Provides a button column whose cells can be switched off one by one. The column uses the
 * disabling cell as its template, so each new cell has an Enabled flag. A disabled cell ignores
 * content clicks and paints background, border and grey text instead of a button face.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AWGViewer
{
    /// <summary>A button column whose cells can be disabled.</summary>
    public class DataGridViewDisableButtonColumn : DataGridViewButtonColumn
    {
        public DataGridViewDisableButtonColumn()
        {
            CellTemplate = new DataGridViewDisableButtonCell();
        }
    }

    /// <summary>A button cell that is drawn grey and ignores clicks while disabled.</summary>
    public class DataGridViewDisableButtonCell : DataGridViewButtonCell
    {
        private bool enabled = true;

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// The grid creates cells by cloning, and base.Clone does not know the enabled field, so it
        /// is copied here. Without this, a copied cell would always come back enabled.
        /// </summary>
        public override object Clone()
        {
            DataGridViewDisableButtonCell cell = (DataGridViewDisableButtonCell)base.Clone();
            cell.Enabled = enabled;
            return cell;
        }

        /// <summary>
        /// A disabled cell skips the base handler, so the content click is not handled for it.
        /// </summary>
        protected override void OnContentClick(DataGridViewCellEventArgs e)
        {
            if (enabled)
                base.OnContentClick(e);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if (enabled)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText,
                           cellStyle, advancedBorderStyle, paintParts);
                return;
            }
            // Disabled drawing: cell background, then border, then the text in grey, with no
            // button face.
            using (SolidBrush back = new SolidBrush(cellStyle.BackColor))
                graphics.FillRectangle(back, cellBounds);
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            TextRenderer.DrawText(graphics, formattedValue as string, cellStyle.Font, cellBounds, SystemColors.GrayText);
        }
    }
}
