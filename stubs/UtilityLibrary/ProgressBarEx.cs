// Stand-in for the third-party control UtilityLibrary.WinControls.ProgressBarEx (the UtilityLibrary
// assembly cannot be had). It is a Windows Forms ProgressBar that paints itself in the colour given to
// its constructor, smooth or in blocks, inside an optional 3D border; only the members that
// TranslateStatusPage uses are added.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UtilityLibrary.WinControls
{
	/// <summary>A progress bar drawn in a given colour, smooth or in blocks, with an optional 3D border.</summary>
	public class ProgressBarEx : ProgressBar
	{
		#region Fields

		private bool smooth = false;
		private bool enable3DBorder = false;
		private Border3DStyle border3D = Border3DStyle.Flat;

		#endregion

		#region Constructors

		/// <summary>Creates a progress bar that fills with the given colour.</summary>
		public ProgressBarEx(Color barColor)
		{
			this.ForeColor = barColor;
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		#endregion

		#region Properties

		/// <summary>True to fill the bar in one piece, false to fill it in blocks.</summary>
		public bool Smooth
		{
			get
			{
				return smooth;
			}
			set
			{
				smooth = value;
				this.Style = value ? ProgressBarStyle.Continuous : ProgressBarStyle.Blocks;
				this.Invalidate();
			}
		}

		/// <summary>True to draw the border given by Border3D around the bar.</summary>
		public bool Enable3DBorder
		{
			get
			{
				return enable3DBorder;
			}
			set
			{
				enable3DBorder = value;
				this.Invalidate();
			}
		}

		/// <summary>The style of the 3D border.</summary>
		public Border3DStyle Border3D
		{
			get
			{
				return border3D;
			}
			set
			{
				border3D = value;
				this.Invalidate();
			}
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle bounds = this.ClientRectangle;
			e.Graphics.Clear(this.BackColor);
			if (enable3DBorder)
			{
				ControlPaint.DrawBorder3D(e.Graphics, bounds, border3D);
				bounds.Inflate(-2, -2);
			}

			int range = this.Maximum - this.Minimum;
			int filled = range <= 0 ? 0 : (int)((long)bounds.Width * (this.Value - this.Minimum) / range);
			using (Brush brush = new SolidBrush(this.ForeColor))
			{
				if (smooth)
				{
					e.Graphics.FillRectangle(brush, bounds.X, bounds.Y, filled, bounds.Height);
				}
				else
				{
					int blockWidth = Math.Max(2, bounds.Height * 2 / 3);
					for (int x = 0; x + blockWidth <= filled; x += blockWidth + 2)
					{
						e.Graphics.FillRectangle(brush, bounds.X + x, bounds.Y, blockWidth, bounds.Height);
					}
				}
			}
		}

		#endregion
	}
}
