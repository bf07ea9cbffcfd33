/*
 * Shows a modal two-button dialog and reports which button ended it as a MessageBoxResult. The
 * constructor builds a DialogWindowModel as the data context, with each button's RelayCommand
 * writing OK or Cancel into a shared field before closing. The ShowDialog wrapper resets that
 * field, runs the modal loop, then returns it.
 */
using System;
using System.Windows;
using Brirelor.Services;
using Brirelor.UI.ViewModels;

namespace Brirelor.UI.Views.Windows
{
    public partial class DialogWindow
    {
        MessageBoxResult _result;

        public class DialogWindowModel
        {
            public string TitleText { get; set; }
            public string BodyText { get; set; }
            public ButtonModel NegativeButtonViewModel { get; set; }
            public ButtonModel PositiveButtonViewModel { get; set; }
        }

        public class ButtonModel
        {
            public string Content { get; set; }
            public System.Windows.Input.ICommand Action { get; set; }
        }

        public DialogWindow(string title, string body, string negativeButtonContent, string positiveButtonContent)
        {
            InitializeComponent();
            InitializeModel(title, body, negativeButtonContent, positiveButtonContent);
        }

        /// <summary>
        /// Hides Window.ShowDialog to return a MessageBoxResult instead of a nullable bool; closing
        /// by the title bar leaves None, and an InvalidOperationException from the base call is
        /// swallowed, so the caller also gets None.
        /// </summary>
        public new MessageBoxResult ShowDialog()
        {
            _result = MessageBoxResult.None;
            try
            {
                base.ShowDialog();
            }
            catch (InvalidOperationException)
            {
            }

            return _result;
        }

        #region Private methods

        /// <summary>
        /// Negative maps to Cancel and positive to OK; each command writes the result before
        /// calling Close because ShowDialog reads it only after the modal loop ends.
        /// </summary>
        private void InitializeModel(string title, string body, string negativeButtonContent, string positiveButtonContent)
        {
            var negativeButtonViewModel = new ButtonModel
            {
                Content = negativeButtonContent,
                Action = new RelayCommand((param) =>
                {
                    _result = MessageBoxResult.Cancel;
                    Close();
                })
            };

            var positiveButtonViewModel = new ButtonModel
            {
                Content = positiveButtonContent,
                Action = new RelayCommand((param) =>
                {
                    _result = MessageBoxResult.OK;
                    Close();
                })
            };
            DataContext = new DialogWindowModel
            {
                TitleText = title,
                BodyText = body,
                NegativeButtonViewModel = negativeButtonViewModel,
                PositiveButtonViewModel = positiveButtonViewModel
            };
        }

        #endregion

    }
}
