// Stand-in for the plugin SDK's LoadingView: a busy bar with a text under it, the text shown
// as the host sets LoadingTextContent and LoadingTextVisibility.
using System.Windows;
using System.Windows.Controls;

namespace BRIVERIAPluginInterface.CustomControls.LoadingView
{
    public class LoadingView : UserControl
    {
        private readonly TextBlock loadingText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 12, 0, 0) };

        public LoadingView()
        {
            StackPanel panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 200, Height = 4 });
            panel.Children.Add(loadingText);
            Content = panel;
        }

        public string LoadingTextContent
        {
            get { return loadingText.Text; }
            set { loadingText.Text = value; }
        }

        public Visibility LoadingTextVisibility
        {
            get { return loadingText.Visibility; }
            set { loadingText.Visibility = value; }
        }
    }
}
