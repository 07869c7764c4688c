// Stand-in for WPF's PresentationFramework, System.Windows.MessageBox only: WPF does not run on Mono, so the
// message goes to standard error and the box answers OK. Members as the library code calls them.
namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0
    }

    public enum MessageBoxImage
    {
        None = 0,
        Exclamation = 48,
        Warning = 48,
        Asterisk = 64
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine(string.IsNullOrEmpty(caption) ? messageBoxText : caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
