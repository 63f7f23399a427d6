/*
 * Runs UpdateForm's message loop on an STA thread until that form closes.
 */
using System;
using System.Windows.Forms;
using App.Updater;

namespace App
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new UpdateForm());
        }
    }
}
