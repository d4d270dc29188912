using System.Windows;
using ObleTor.Clients.Windows.Ui.Controls;
using NLog;

namespace ObleTor.Clients.Windows.Ui.ViewModels
{
#pragma warning disable 1574
    /// <summary>
    /// A class for creating message boxes.
    /// </summary>
    /// <see cref="System.Windows.MessageBox"/>
    /// <see cref="DevComponents.WpfCustomMessageBox.Message"/>
    public class MessageBoxEx
#pragma warning restore 1574
    {
        /// <summary>
        /// Displays the specified message.
        /// </summary>
        /// <param name="parent">Reference to the window which owns this message box.</param>
        /// <param name="messageBoxText">The text of the message box.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value.</returns>
        public static MessageBoxResult Show(Window parent, string messageBoxText) { return Show(parent, messageBoxText, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None); }

        /// <summary>
        /// Displays the specified message with the specified caption.
        /// </summary>
        /// <param name="parent">Reference to the window which owns this message box.</param>
        /// <param name="messageBoxText">The text of the message box.</param>
        /// <param name="caption">The caption of the message box.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value.</returns>
        public static MessageBoxResult Show(Window parent, string messageBoxText, string caption) { return Show(parent, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None); }

        /// <summary>
        /// Displays the specified message with the specified caption and button.
        /// </summary>
        /// <param name="parent">Reference to the window which owns this message box.</param>
        /// <param name="messageBoxText">The text of the message box.</param>
        /// <param name="caption">The caption of the message box.</param>
        /// <param name="button">The button.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value.</returns>
        public static MessageBoxResult Show(Window parent, string messageBoxText, string caption, MessageBoxButton button) { return Show(parent, messageBoxText, caption, button, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None); }

        /// <summary>
        /// Displays the specified message with the specified caption and button.
        /// </summary>
        /// <param name="parent">Reference to the window which owns this message box.</param>
        /// <param name="messageBoxText">The text of the message box.</param>
        /// <param name="caption">The caption of the message box.</param>
        /// <param name="button">The button.</param>
        /// <param name="icon">The icon to display.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value.</returns>
        public static MessageBoxResult Show(Window parent, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) { return Show(parent, messageBoxText, caption, button, icon, MessageBoxResult.None, MessageBoxOptions.None); }

        /// <summary>
        /// Displays the specified message with the specified caption, button, image and default result.
        /// </summary>
        /// <param name="parent">Reference to the window which owns this message box.</param>
        /// <param name="messageBoxText">The text of the message box.</param>
        /// <param name="caption">The caption of the message box.</param>
        /// <param name="button">The button.</param>
        /// <param name="icon">The icon to display.</param>
        /// <param name="defaultResult">The initial button that will be selected.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value.</returns>
        public static MessageBoxResult Show(Window parent, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) { return Show(parent, messageBoxText, caption, button, icon, defaultResult, MessageBoxOptions.None); }

        /// <summary>
        /// Displays the specified message with the specified caption, button, image,
        /// default result and message alignment.
        /// </summary>
        /// <param name="parent">Reference to the window which owns this message box.</param>
        /// <param name="messageBoxText">The text of the message box.</param>
        /// <param name="caption">The caption of the message box.</param>
        /// <param name="button">The button.</param>
        /// <param name="icon">The icon to display.</param>
        /// <param name="defaultResult">The initial button that will be selected.</param>
        /// <param name="options">One of the <see cref="MessageBoxOptions"/> values.</param>
        /// <returns>A <see cref="MessageBoxResult"/> value.</returns>
        public static MessageBoxResult Show(Window parent, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon,
           MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            // Every Show overload ends here. The shorter ones pass a null caption,
            // MessageBoxButton.OK, and None for image, default result and options. Owner must be
            // set before ShowDialog, because ShowDialog blocks until the box closes. The owned box
            // stays above its parent and is minimized with it. A null parent leaves the box
            // without an owner.
            var messageBox = new MessageBoxExView(messageBoxText, caption, button, icon, defaultResult, options);
            messageBox.Owner = parent;
            messageBox.ShowDialog();
            // Result is read only after ShowDialog returns, so it holds the button the user chose,
            // or whatever the view left there if the box was closed another way.
            return messageBox.Result;
        }

        /// <summary>
        /// Displays the specified view model in a message box.
        /// </summary>
        /// <param name="parent">Reference to the window which owns this message box.</param>
        /// <param name="viewModel">A view model</param>
        /// <returns>A <see cref="MessageBoxResult"/> value.</returns>
        public static MessageBoxResult Show(Window parent, MessageBoxExViewModel viewModel)
        {
            // This follows the same order as the text overload: set Owner, show modally, then read
            // Result. The view model supplies the text, caption, buttons and icon that the other
            // overloads pass one by one.
            var messageBox = new MessageBoxExView(viewModel);
            messageBox.Owner = parent;
            messageBox.ShowDialog();
            return messageBox.Result;
        }
    }
}
