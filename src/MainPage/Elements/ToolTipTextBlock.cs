/*
 * A TextBlock whose tooltip opens only when trimming is on and the measured text is wider than the
 * block, so text that fits shows no tooltip.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaldeNo.MainPage.Elements
{
    public class ToolTipTextBlock : TextBlock
    {
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            if (this.TextTrimming != TextTrimming.None)
            {
                e.Handled = !IsTextTrimmed();
            }
        }

        private bool IsTextTrimmed()
        {
            var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            var formatText = new FormattedText(
                this.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                this.FlowDirection,
                typeface,
                this.FontSize,
                this.Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Both widths are cut to whole units first, so 200.7 against 200.2 compares 200 with
            // 200 and the tooltip stays hidden.
            return (int)formatText.Width > (int)this.ActualWidth;
        }
    }
}
