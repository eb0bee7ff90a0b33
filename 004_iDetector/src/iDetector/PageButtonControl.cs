/*
 * Keeps one page button highlighted at a time. The constructor records the first button's border
 * and foreground brushes as the normal look. Each switch then restores the previous button to
 * those brushes with normal weight before painting the new one with a fixed highlight brush and
 * bold text.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;


namespace iDetector
{
	internal class PageButtonControl
	{
		private Button CurrentButton;
		private Brush NormalBorderBrush;
		private Brush NormalForegroundBrush;
		private Brush LightBrush;

		public PageButtonControl(Button button) 
		{
            LightBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(28, 160, 136));

			// The normal brushes are taken from the first button only, and every later button is
			// restored to these rather than to its own originals.
			NormalBorderBrush = button.BorderBrush;
			NormalForegroundBrush = button.Foreground;

			// highlight the button
			LightButton(button);
			// LightButton has already set CurrentButton by this point; CurrentButton was still
			// null during that call, so the equality guard did not skip the first highlight.
			CurrentButton = button;
		}

		public void LightButton(Button button)
		{
			if (CurrentButton == button)
				return;

			// restore the old one.
			if (CurrentButton != null)
			{
				CurrentButton.BorderBrush = NormalBorderBrush;
				CurrentButton.Foreground = NormalForegroundBrush;
				CurrentButton.FontWeight = FontWeights.Normal;
			}

			CurrentButton = button;

			// light the new one
			CurrentButton.BorderBrush = LightBrush;
			CurrentButton.Foreground = LightBrush;
			CurrentButton.FontWeight = FontWeights.Bold;
		}
	}
}
