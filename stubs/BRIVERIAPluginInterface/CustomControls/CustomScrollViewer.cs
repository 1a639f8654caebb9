// Stand-in for the plugin SDK's CustomScrollViewer: a plain ScrollViewer that scrolls its
// content vertically.
using System.Windows.Controls;

namespace BRIVERIAPluginInterface.CustomControls.CustomScrollViewer
{
    public class CustomScrollViewer : ScrollViewer
    {
        public CustomScrollViewer()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }
    }
}
