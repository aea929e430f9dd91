using System.Windows;

namespace Hobbyist_Core.MessageBoxMetro
{
    public enum MessageBoxType
    {
        Error,
        Information,
        Question
    }

    /// <summary>
    /// Shows message boxes on the UI thread, also when called from another thread.
    /// </summary>
    public class MessageBoxDispatcher
    {
        public static readonly MessageBoxDispatcher Instance = new MessageBoxDispatcher();

        /// <summary>
        /// A Question asks Yes or No; the others have only OK. Owner may be null.
        /// </summary>
        public MessageBoxResult Show(string message, string title, MessageBoxType type, Window owner)
        {
            var dispatcher = owner != null ? owner.Dispatcher : Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => Show(message, title, type, owner));
            }

            var buttons = type == MessageBoxType.Question ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            var image = type == MessageBoxType.Error ? MessageBoxImage.Error
                : type == MessageBoxType.Question ? MessageBoxImage.Question : MessageBoxImage.Information;
            return owner != null ? MessageBox.Show(owner, message, title, buttons, image)
                : MessageBox.Show(message, title, buttons, image);
        }
    }
}
