using Microsoft.HomeServer.Controls;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public static class UIMessage
    {
        public static void ShowErrorMessage(string message)
        {
            QMessageBox.Show(message, "Error");
        }

        /// <summary>
        /// Called with every action's result: a code of 0 is success and shows nothing.
        /// </summary>
        public static void ShowErrorMessage(string message, int code)
        {
            if (code != 0)
            {
                QMessageBox.Show(message + " (code " + code + ")", "Error");
            }
        }

        public static void ShowWarningMessage(string message)
        {
            QMessageBox.Show(message, "Warning");
        }
    }
}
