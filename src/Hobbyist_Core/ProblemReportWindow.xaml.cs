/*
 * Lets the user describe a problem and posts it, with the app data set earlier through
 * ProblemReportContents, as a problem report.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Hobbyist_Core.MessageBoxMetro;

namespace Hobbyist_Core
{
    public partial class ProblemReportWindow
    {
        public ProblemReportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sends off the UI thread, tells the user the outcome and closes once the report was sent.
        /// </summary>
        private async void SendClick(object sender, RoutedEventArgs e)
        {
            // Disabled so a second click can't post twice while a send is pending; re-enabled only
            // on failure.
            sendButton.IsEnabled = false;
            var description = descriptionBox.Text;
            string failure;
            try
            {
                // A false from Send, a non-success HTTP status, becomes a message too.
                failure = await Task.Run(() => ProblemReportContents.Instance.Send(description)) ? null : "The report was refused.";
            }
            catch (Exception exception)
            {
                // GetBaseException unwraps the AggregateException thrown by Send's .Result,
                // showing the innermost error.
                failure = exception.GetBaseException().Message;
            }
            if (failure == null)
            {
                MessageBoxDispatcher.Instance.Show("Thank you, the report was sent.", "Off Remote Helper", MessageBoxType.Information, this);
                Close();
                return;
            }
            MessageBoxDispatcher.Instance.Show("Couldn't send the report: " + failure, "Off Remote Helper", MessageBoxType.Error, this);
            sendButton.IsEnabled = true;
        }
    }
}
