/*
 * Draws a round lamp in one of two colors that can blink. The blinking is driven by a timer passed
 * to setTimer. Each tick flips the phase only while the lamp is active and flashing and the
 * interval has nearly passed, then repaints. OnPaint picks the color from the active flag and the
 * current phase.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EASWindowsFormsControlLibrary
{
    /// <summary>
    /// A round lamp: ColorOn while active, ColorOff while not; a flashing lamp alternates
    /// on the ticks of the timer it is given, after FlashIntervals milliseconds.
    /// </summary>
    public class Led : Control
    {
        private Color colorOn = Color.Green;
        private Color colorOff = Color.Gray;
        private bool active;
        private bool flash;
        /// <summary>
        /// True during the dark half of a blink; setting Flash resets it, so a lamp that starts
        /// flashing begins lit.
        /// </summary>
        private bool flashPhaseOff;
        private int flashInterval = 500;
        private DateTime lastToggle = DateTime.Now;

        public Led()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        }

        public Color ColorOn
        {
            get { return colorOn; }
            set { colorOn = value; Invalidate(); }
        }

        public Color ColorOff
        {
            get { return colorOff; }
            set { colorOff = value; Invalidate(); }
        }

        /// <summary>
        /// Kept as a string. The setter uses int.Parse, so a non-numeric value throws
        /// FormatException and the old interval stays.
        /// </summary>
        public string FlashIntervals
        {
            get { return "" + flashInterval; }
            set { flashInterval = int.Parse(value); }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; Invalidate(); }
        }

        public bool Flash
        {
            get { return flash; }
            set { flash = value; flashPhaseOff = false; Invalidate(); }
        }

        /// <summary>
        /// The handler is never removed, so the timer keeps this lamp referenced for as long as the
        /// timer lives.
        /// </summary>
        public void setTimer(Timer timer)
        {
            timer.Tick += delegate
            {
                // The 50 ms slack lets a timer ticking at about the interval flip on every tick:
                // with 500 ms and ticks 490 ms apart, 490 >= 450 passes. While inactive or not
                // flashing, the phase is left as it is.
                if (flash && active && (DateTime.Now - lastToggle).TotalMilliseconds >= flashInterval - 50)
                {
                    flashPhaseOff = !flashPhaseOff;
                    lastToggle = DateTime.Now;
                    Invalidate();
                }
            };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color color = active && !(flash && flashPhaseOff) ? colorOn : colorOff;
            // Uses the smaller side minus one pixel so the outline stays inside the client area; a
            // 20x30 control gets a 19-pixel circle at its top-left corner.
            int d = Math.Min(ClientSize.Width, ClientSize.Height) - 1;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (SolidBrush brush = new SolidBrush(color))
                e.Graphics.FillEllipse(brush, 0, 0, d, d);
            e.Graphics.DrawEllipse(Pens.DimGray, 0, 0, d, d);
        }
    }
}
