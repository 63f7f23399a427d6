/*
 * Shows an exception to the user in a message box, choosing the icon and detail by the exception's
 * type.
 */
using System;
using System.Windows.Forms;
using l;

namespace App.ErrorHandling
{
    internal class ErrorHandler
    {
        // Show the exception to the user
        internal static void ShowError(System.Exception exception)
        {
            // ApplicationException and its subclasses get an information icon and the message
            // only; any other exception gets an error icon with its stack trace appended.
            if (exception.GetType() == typeof(System.ApplicationException) || exception.GetType().IsSubclassOf(typeof(System.ApplicationException)))
            {
                MessageBox.Show(exception.Message, Strings.jg(0), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show(exception.Message + Strings.jg(14) + exception.StackTrace, Strings.jg(26), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
