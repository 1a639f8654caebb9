/*
 * Lets markup attach a Content object and a DataTemplate to a TaskbarItemInfo and turns them into
 * the taskbar overlay icon. Both properties share one change callback, which rebuilds the overlay
 * whenever either changes, so they can be set in any order. The icon appears once both are
 * non-null and is cleared while either is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;

namespace TaldeNo.MainPage.Elements
{
    public class TaskbarItemOverlay
    {
        public static readonly DependencyProperty ContentProperty =
    DependencyProperty.RegisterAttached(
        "Content",
        typeof(object),
        typeof(TaskbarItemOverlay),
        new PropertyMetadata(OnPropertyChanged));

        public static readonly DependencyProperty TemplateProperty =
    DependencyProperty.RegisterAttached(
        "Template",
        typeof(DataTemplate),
        typeof(TaskbarItemOverlay),
        new PropertyMetadata(OnPropertyChanged));
        public static object GetContent(DependencyObject dependencyObject)
        {
            return dependencyObject.GetValue(ContentProperty);
        }

        public static void SetContent(DependencyObject dependencyObject,
        object content)
        {
            dependencyObject.SetValue(ContentProperty, content);
        }

        public static DataTemplate GetTemplate(DependencyObject dependencyObject)
        {
            return (DataTemplate)dependencyObject.GetValue(TemplateProperty);
        }

        public static void SetTemplate(DependencyObject dependencyObject,
                                       DataTemplate template)
        {
            dependencyObject.SetValue(TemplateProperty, template);
        }

        private static void OnPropertyChanged(
            DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The owner must be a TaskbarItemInfo; any other object makes this cast throw.
            var taskbarItemInfo = (TaskbarItemInfo)dependencyObject;
            object content = GetContent(taskbarItemInfo);
            DataTemplate template = GetTemplate(taskbarItemInfo);

            if (template is null || content is null)
            {
                taskbarItemInfo.Overlay = null;
                return;
            }

            // 20 by 20 at 96 DPI, so the icon is 20 device pixels square.
            var rtb = new RenderTargetBitmap(20, 20, 96, 96, PixelFormats.Default);
            var cc = new ContentControl
            {
                ContentTemplate = template,
                Content = content
            };

            // The control is never added to a window, so it is laid out here at the bitmap's size
            // before it is drawn.
            cc.Arrange(new Rect(0, 0, 20, 20));

            rtb.Render(cc);

            // Each change renders a new bitmap rather than redrawing the old one.
            taskbarItemInfo.Overlay = rtb;
        }
    }
}
