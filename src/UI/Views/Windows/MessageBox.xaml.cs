/*
 * Provides a modeless informational box and a modal Yes/No box built from the same window. Show
 * runs on the application dispatcher and returns right away. ShowYesNo blocks until the dialog
 * closes and returns the recorded answer.
 */
using System;
using System.Windows;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Views.Windows
{
    /// <summary>
    /// Interaction logic for MessageBox.xaml
    /// </summary>
    public partial class MessageBox : Window
    {
        /// <summary>
        /// Stays at its default, MessageBoxResult.None, unless a Yes or No button is clicked.
        /// </summary>
        public MessageBoxResult _messageBoxResult;
        public MessageBox(string message)
        {
            InitializeComponent();
            Ok.Click += (sender, e) =>
            {
                Close();
            };
            Message.Text = message;
        }
        /// <summary>
        /// Chains to the public constructor for the basic setup, then adds the Yes/No handlers,
        /// translated captions and the visible No button.
        /// </summary>
        private MessageBox(string message, MessageBoxButton button) : this(message)
        {
            InitializeComponent();
            Ok.Click += (sender, e) =>
            {
                _messageBoxResult = MessageBoxResult.Yes;
                Close();
            };
            Cancel.Click += (sender, e) =>
            {
                _messageBoxResult = MessageBoxResult.No;
                Close();
            };
            Message.Text = message;
            Cancel.Content = TranslationSourceViewModel.Instance["No"];
            Ok.Content = TranslationSourceViewModel.Instance["Yes"];
            Cancel.Visibility = Visibility.Visible;
        }
        public static void Show(string message)
        {
            // Invoke runs the creation on the UI thread and blocks the caller until it runs, since
            // windows must be created on that thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var messageBox = new MessageBox(message);
                messageBox.Show();
            }));
        }

        public static MessageBoxResult ShowYesNo(string message)
        {
            var messageBox = new MessageBox(message, MessageBoxButton.YesNo);
            // Once dispatcher shutdown has begun no dialog is shown, and the default None is
            // returned.
            if (!messageBox.Dispatcher.HasShutdownStarted)
            {
                try
                {
                    messageBox.ShowDialog();
                }
                catch (InvalidOperationException)
                {
                    // An InvalidOperationException from ShowDialog yields None rather than an
                    // exception.
                    return MessageBoxResult.None;
                }
              
            }
            return messageBox._messageBoxResult;
        }
    }
}
