/*
 * Builds localized confirmation dialogs. Each public factory passes resource keys to
 * CreateDialogWindow, which resolves them through the translation source. For the Preferences
 * owner it also attaches the dialog to the open PreferencesWindow and centers it over that window.
 */
using Brirelor.UI.ViewModels;
using Brirelor.UI.Views.Windows;
using System.Linq;
using System.Windows;

namespace Brirelor.UI
{
    internal static class DialogWindowFactory
    {
        private enum Owner
        {
            Preferences
        }

        public static DialogWindow CreateDisableMicVolumeLockWarnDialog()
        {
            return CreateDialogWindow(
                title: "AreYouSureWarning",
                body: "DisableMicVolumeLockWarnBody",
                negativeButtonContent: "DisableMicVolumeLockButton",
                positiveButtonContent: "Cancel",
                ownerType: Owner.Preferences
            );
        }

        public static DialogWindow CreateAllowHVCLocalWarningDialog()
        {
            return CreateDialogWindow(
            title: "AllowHvcWarningTitle",
            body: "AllowHvcWarningDesc",
            negativeButtonContent: "TurnOn",
            positiveButtonContent: "Cancel",
            ownerType: Owner.Preferences
);
        }

        private static DialogWindow CreateDialogWindow(string title, string body, string negativeButtonContent, string positiveButtonContent, Owner ownerType)
        {
            var dialogWindow = new DialogWindow(
                title: GetResource(title),
                body: GetResource(body),
                negativeButtonContent: GetResource(negativeButtonContent),
                positiveButtonContent: GetResource(positiveButtonContent)
            );

            Window owner = null;
            if (ownerType == Owner.Preferences)
            {
                // First throws if no PreferencesWindow is open, so these factories may only be
                // called while preferences are shown.
                owner = Application.Current.Windows.OfType<PreferencesWindow>().First();
            }

            if (owner != null)
            {
                dialogWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                dialogWindow.Owner = owner;
                // Centers manually from the owner's current position. For example, owner Left 100
                // and Width 800 give 100 + 400 - 240 = 260; Top is derived the same way with 244.
                dialogWindow.Left = owner.Left + owner.Width / 2 - 480 / 2;
                dialogWindow.Top = owner.Top + owner.Height / 2 - 244 / 2;
            }

            return dialogWindow;
        }

        private static string GetResource(string name)
        {
            // Keys are looked up when the dialog is created, so an open dialog keeps the text of
            // the language that was active when it was built.
            return TranslationSourceViewModel.Instance[name];
        }
    }
}
