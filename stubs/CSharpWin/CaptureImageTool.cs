/*
 * Stand-in for the outside CSharpWin screen capture tool, which no package registry serves: a
 * Windows Forms dialog that shows the screen, lets the user drag a rectangle and gives it as Image
 * with DialogResult.OK. Esc cancels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CSharpWin
{
    public class CaptureImageTool : Form
    {
        private readonly Bitmap screen;
        private Point start;
        private Rectangle selection = Rectangle.Empty;
        private bool dragging;

        public Image Image { get; private set; }

        public CaptureImageTool()
        {
            Rectangle bounds = SystemInformation.VirtualScreen;
            screen = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(screen))
            {
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
            TopMost = true;
            ShowInTaskbar = false;
            DoubleBuffered = true;
            Cursor = Cursors.Cross;
            KeyPreview = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
            }
            base.OnKeyDown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                start = e.Location;
                selection = new Rectangle(e.Location, Size.Empty);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                selection = Rectangle.FromLTRB(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y), Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (dragging && e.Button == MouseButtons.Left)
            {
                dragging = false;
                if (selection.Width > 0 && selection.Height > 0)
                {
                    Image = screen.Clone(selection, screen.PixelFormat);
                    DialogResult = DialogResult.OK;
                }
            }
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(screen, Point.Empty);
            using (Brush shade = new SolidBrush(Color.FromArgb(96, Color.Black)))
            using (Region outside = new Region(ClientRectangle))
            {
                outside.Exclude(selection);
                e.Graphics.FillRegion(shade, outside);
            }
            if (selection.Width > 0 && selection.Height > 0)
            {
                e.Graphics.DrawRectangle(Pens.DeepSkyBlue, selection);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                screen.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
