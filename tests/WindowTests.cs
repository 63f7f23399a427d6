/*
 * Drives real windows and reads the message boxes they show. MessageBoxes starts a Windows Forms
 * timer and runs the action; on each tick the timer closes the first modal form it finds and
 * records its caption and text. The tests compare those records for UpdateForm starting with no
 * server and for ErrorHandler.ShowError with two kinds of exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using App.ErrorHandling;
using App.Updater;
using Xunit;

namespace App.Tests
{
    // Needs a display (xvfb-run): the message boxes are real windows, closed by a timer.
    public class WindowTests
    {
        // Runs the action and returns "caption|text" of each message box it showed.
        private static List<string> MessageBoxes(Action action)
        {
            var shown = new List<string>();
            // This timer ticks on the UI thread, and it still fires while the action is blocked
            // inside a modal box because that box runs its own message loop.
            var timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal)
                    {
                        // Mono's message box keeps its text in this private field.
                        var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        shown.Add(form.Text + "|" + text.GetValue(form));
                        form.Close();
                        // One box is closed per tick; a later box is caught on the next tick.
                        break;
                    }
                }
            };
            timer.Start();
            action();
            timer.Stop();
            timer.Dispose();
            return shown;
        }

        [Fact]
        public void StartWithoutServerSaysRemoteFilesAreNotAvailableAndTheWindowStays()
        {
            using (var form = new UpdateForm())
            {
                // An empty caption and the text #210, which is what Strings.jg returns for id 210.
                Assert.Equal(new[] { "|#210" }, MessageBoxes(() => form.Show()));
                Assert.True(form.Visible);
            }
        }

        [Fact]
        public void ErrorIsShownAsInformationForApplicationExceptionElseWithStackTrace()
        {
            Exception error;
            // Throwing and catching gives the exception a real StackTrace, which the second
            // expected text includes.
            try
            {
                throw new InvalidOperationException("broken");
            }
            catch (Exception exception)
            {
                error = exception;
            }

            Assert.Equal(new[] { "#0|stopped" }, MessageBoxes(() => ErrorHandler.ShowError(new ApplicationException("stopped"))));
            Assert.Equal(new[] { "#26|broken#14" + error.StackTrace }, MessageBoxes(() => ErrorHandler.ShowError(error)));
        }
    }
}
