// Stand-in for the WpfMessageBox library (not served here): the members the program calls. It shows a
// System.Windows.MessageBox with the same title, header and text, buttons and image, and returns its result.
using System.Windows;

namespace WpfMessageBoxLibrary
{
    public class WpfMessageBoxProperties
    {
        public MessageBoxButton Button { get; set; }

        public string Header { get; set; }

        public MessageBoxImage Image { get; set; }

        public string Text { get; set; }

        public string Title { get; set; }
    }

    public static class WpfMessageBox
    {
        public static MessageBoxResult Show(Window owner, ref WpfMessageBoxProperties properties)
        {
            var message = string.IsNullOrWhiteSpace(properties.Text)
                ? properties.Header
                : properties.Header + "\n\n" + properties.Text;
            return owner == null
                ? MessageBox.Show(message, properties.Title, properties.Button, properties.Image)
                : MessageBox.Show(owner, message, properties.Title, properties.Button, properties.Image);
        }
    }
}
