/*
 * Checks a server for a newer release, downloads the listed files with two progress bars, then
 * launches the client executable and exits. On load it chooses a server URL from two endpoints and
 * compares remote and local versions as dates. The update chains asynchronous downloads: each
 * completion moves the staged file into place and starts the next, and the last one writes the new
 * version locally. Byte totals, file index and current name sit in static fields shared by the
 * handlers and helpers.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Runtime.CompilerServices;
using App.ErrorHandling;
using App.Http;
using l;

namespace App.Updater
{
    public class UpdateForm : Form
    {
        private WebClient webClient = new WebClient();
        private static string serverUrl;
        /// <summary>
        /// The overall bar shows (downloadedBytes + bytes received) / totalBytes * 100; with 400
        /// bytes finished, 100 received and a total of 1000 it shows 50.
        /// </summary>
        private static long totalBytes = 0;
        private static int fileCount = 0;
        private static string[] fileNames = null;
        /// <summary>
        /// Downloads started so far; DownloadFile increments it and the completion handler passes
        /// it back as the next index.
        /// </summary>
        private static int fileIndex = 0;
        /// <summary>
        /// Read only in the progress handler, so a cancel takes effect at the next progress event.
        /// </summary>
        private bool cancelRequested = false;
        private static long downloadedBytes = 0;
        private static string currentFile;
        private static long currentFileBytes = 0;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar fileProgressBar;
        private System.Windows.Forms.Label fileLabel;
        private System.Windows.Forms.ProgressBar totalProgressBar;
        private System.Windows.Forms.Label totalLabel;
        private System.Windows.Forms.Button cancelButton;

        // Constructor
        public UpdateForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exceptions the helpers do not catch, including unparsable versions, end in the catch
        /// below and are shown through ErrorHandler.
        /// </summary>
        private void UpdateForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Set initial Boolean variable to false.
                cancelRequested = false;

                // Check server availability
                HttpRequester requester = new HttpRequester();
                HttpResult result;

                RequestOptions options = new RequestOptions();
                options.SetUrl(Strings.jg(40));
                result = requester.SendRequest(options);

                // The first endpoint becomes the server when its response text equals the expected
                // text; otherwise the second endpoint's response text itself becomes the server
                // URL if it contains the expected fragment.
                if (result.GetText() == Strings.jg(98))
                {
                    serverUrl = Strings.jg(40);
                }
                else
                {
                    HttpRequester fallbackRequester = new HttpRequester();

                    RequestOptions fallbackOptions = new RequestOptions();
                    fallbackOptions.SetUrl(Strings.jg(108));
                    result = fallbackRequester.SendRequest(fallbackOptions);

                    if (result.GetText().Contains(Strings.jg(192)))
                    {
                        serverUrl = result.GetText();
                    }
                    else
                    {
                        // Remote files are not available.
                        MessageBox.Show(Strings.jg(210));
                        // Returns without starting the client or closing the form.
                        return;
                    }
                }

                string remoteVersion = GetRemoteVersion(serverUrl);
                // ReadXmlSetting gives an empty string when the local entry is missing.
                string localVersion = ReadXmlSetting(System.Windows.Forms.Application.StartupPath + Strings.jg(248), Strings.jg(276));

                if (!(string.IsNullOrEmpty(remoteVersion)) && !(string.IsNullOrEmpty(localVersion)))
                {
                    // Versions are dates in the invariant culture; only a strictly later remote
                    // date starts an update, so equal dates, or either value empty, run the
                    // client.
                    if (System.DateTime.Compare(System.Convert.ToDateTime(remoteVersion, System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToDateTime(localVersion, System.Globalization.CultureInfo.InvariantCulture)) > 0)
                    {
                        StartUpdate();
                    }
                    else
                    {
                        StartClient();
                    }
                }
                else
                {
                    StartClient();
                }
            }
            catch (System.Exception ex)
            {
                ErrorHandler.ShowError(ex);
            }
        }

        /// <summary>
        /// Hooks both WebClient events before any download starts, then reads the total size and
        /// file list; a zero total or a null list runs the client instead.
        /// </summary>
        private void StartUpdate()
        {
            // Hook up WebClient Events
            webClient.DownloadProgressChanged += delegate (object wcsender, System.Net.DownloadProgressChangedEventArgs progress)
            {
                // If cancel button status is true, then clean down and exit
                if (cancelRequested == true)
                {
                    // Clean down once: later progress events only update the window
                    cancelRequested = false;

                    // CancelAsync ends the transfer with a cancelled completion event; the pause
                    // before deleting lets the download stop writing the staged file.
                    if (webClient.IsBusy == true)
                    {
                        // If busy, cancel
                        webClient.CancelAsync();
                        webClient.Dispose();
                    }

                    // Delete any half downloaded files
                    System.Threading.Thread.Sleep(1000);
                    // Deletes the staged copy of every listed file; files already finished were
                    // moved out of staging and stay updated. StartClient then exits the
                    // application.
                    foreach (string fileName in fileNames)
                    {
                        if ((System.IO.File.Exists(System.Windows.Forms.Application.StartupPath + Strings.jg(628) + fileName)))
                        {
                            System.IO.File.Delete(System.Windows.Forms.Application.StartupPath + Strings.jg(628) + fileName);
                        }
                    }

                    // Assume client still works okay, so run the app
                    StartClient();
                    return;
                }

                // Update file download name
                fileLabel.Text = string.Format(CultureInfo.InvariantCulture, Strings.jg(1534), currentFile, FormatBytes(progress.BytesReceived), FormatBytes(progress.TotalBytesToReceive));
                // Store the total byte in a global variable for next file download
                currentFileBytes = progress.TotalBytesToReceive;

                // Update the progress bar for all downloads
                totalProgressBar.Value = System.Convert.ToInt32((float)(downloadedBytes + progress.BytesReceived) / totalBytes * 100);
                // Update the progress bar for the single download only
                fileProgressBar.Value = progress.ProgressPercentage;
            };

            // Hook up WebClient Event to invoke this function after download completes
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;

            // Get total files update size
            totalBytes = GetTotalFileSize(serverUrl + Strings.jg(292));
            // GetTotalFileSize returns 0 on a WebException or when the size attribute is missing,
            // since Convert.ToInt64 maps null to 0; stopping here also keeps the progress formula
            // away from a zero total.
            if (totalBytes == 0)
            {
                // Can't connect to the server. Quit updater.
                StartClient();
                return;
            }

            // Initialise variables
            fileIndex = 0;
            downloadedBytes = 0;

            // Get list of files to download
            GetFileList();

            // Start download process from intial file and sub to next file.
            if (fileNames != null)
                DownloadFile(0);
            else
                StartClient();
        }

        // Get total file size
        private static long GetTotalFileSize(string url)
        {
            // Takes the attribute of the first element with the size name; a non-numeric value
            // throws FormatException, which is not caught here.
            long size = 0;

            try
            {
                // Access XML file on the server to read the total size
                System.Net.WebClient client = new System.Net.WebClient();
                System.IO.Stream stream = client.OpenRead(url);
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream);
                // Without a resolver, DTDs or external entities named in the server's XML are not
                // fetched.
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.Name == Strings.jg(356))
                    {
                        string value = reader.GetAttribute(Strings.jg(380));
                        size = System.Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    }
                }

                // close the XML reader and stream reader
                reader.Close();
                stream.Close();
            }
            catch (System.Net.WebException ex)
            {
                ShowMessage(ex.Message);
            }

            return size;
        }

        // Get the list of files for update
        private static void GetFileList()
        {
            // Access the files list on the server
            // add all file name to string array and store the total file count
            string listUrl = serverUrl + Strings.jg(392);
            // Reads the same server file as GetRemoteVersion. Only WebException is caught; a
            // missing table leaves table null, and the NullReferenceException reaches the Load
            // handler's catch.
            System.Net.WebClient client = new System.Net.WebClient();
            System.Data.DataSet dataSet = new System.Data.DataSet();
            dataSet.Locale = System.Globalization.CultureInfo.InvariantCulture;

            try
            {
                // Open the files list
                System.IO.Stream stream = client.OpenRead(listUrl);

                // Read XML file to data set
                dataSet.ReadXml(stream);
                System.Data.DataTable table = dataSet.Tables[Strings.jg(466)];
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // fileCount only feeds the label; the download chain stops on fileNames.Length
                // instead.
                fileCount = table.Rows.Count;

                // Concatenate the file name string with comma delimiters
                for (int index = 0; index < table.Rows.Count; index++)
                {
                    // Names are joined with a separator and split on ','; with no rows the builder
                    // stays empty and Split yields one empty name.
                    if (index == 0)
                    {
                        builder.Append(table.Rows[index][Strings.jg(498)].ToString());
                    }
                    else
                    {
                        builder.Append(Strings.jg(522) + table.Rows[index][Strings.jg(498)].ToString());
                    }
                }

                // Close the xml stream
                stream.Close();
                // place the comma delimited string of file names to a string array
                fileNames = builder.ToString().Split(',');
            }
            catch (System.Net.WebException ex)
            {
                ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// The index passed names the next file: after the reset the first call sets fileIndex to 1
        /// and loads fileNames[0], and its completion calls DownloadFile(1). Files land in a
        /// staging path under the startup folder and are moved into place on completion. Transfer
        /// errors arrive in the completion event, not the catch.
        /// </summary>
        private void DownloadFile(int index)
        {
            try
            {
                // Download the new files to the application directory
                // Concatenate the App path with the file name to build the fill path
                // download overwrites existing without warning

                fileIndex++;
                currentFile = fileNames[index];

                totalLabel.Text = string.Format(CultureInfo.InvariantCulture, Strings.jg(528), fileIndex, fileCount, FormatBytes(totalBytes));
                fileProgressBar.Value = 0;
                webClient.DownloadFileAsync(new System.Uri(serverUrl + Strings.jg(574) + currentFile), System.Windows.Forms.Application.StartupPath + Strings.jg(628) + currentFile);
            }
            catch (System.Net.WebException ex)
            {
                ShowMessage(ex.Message);
            }
        }

        // Format the bytes into either KB or MB
        private static string FormatBytes(long bytes)
        {
            // Strictly above 1024 becomes KB and above 1024 × 1024 becomes MB, so 1024 itself
            // stays in bytes; 1536 gives 1.5 before KB formatting and 2097152 gives 2 before MB
            // formatting.
            string text = "";
            float value = bytes;

            // Convert the bytes to KB or MB
            if (value / 1024f > 1)
            {
                if (value / 1024f / 1024 > 1)
                {
                    text = ((value / 1024f / 1024).ToString(Strings.jg(648), System.Globalization.CultureInfo.InvariantCulture) + Strings.jg(664));
                }
                else
                {
                    text = ((value / 1024f).ToString(Strings.jg(648), System.Globalization.CultureInfo.InvariantCulture) + Strings.jg(672));
                }
            }
            else
            {
                text = (value.ToString(System.Globalization.CultureInfo.InvariantCulture) + Strings.jg(680));
            }

            return text;
        }

        // Something failed
        private static void ShowMessage(string message)
        {
            MessageBox.Show(message, Strings.jg(686), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }

        // Start the client
        private static void StartClient()
        {
            // Exits this application whether or not the client started; a failed launch is
            // reported first.
            try
            {
                System.Diagnostics.Process.Start(System.Windows.Forms.Application.StartupPath + Strings.jg(698));
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                ShowMessage(ex.Message);
            }
            System.Windows.Forms.Application.Exit();
        }

        // Load xml file and read the required value.
        internal static string ReadXmlSetting(string path, string key)
        {
            // The element is found by an XPath built around key under the selected root. An empty
            // string comes back when the element is absent or the XML is malformed; a missing file
            // or root node throws a non-XML exception to the caller.
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.XmlResolver = null;
            System.Xml.XmlNode root;
            System.Xml.XmlElement element = null;

            try
            {
                document.Load(path);
                root = document.SelectSingleNode(Strings.jg(734));
                element = (System.Xml.XmlElement)root.SelectSingleNode(Strings.jg(764) + key + Strings.jg(792));
            }
            catch (System.Xml.XmlException ex)
            {
                ShowMessage(ex.Message);
            }

            if ((element != null))
                return element.GetAttribute(Strings.jg(800));
            else
                return "";
        }

        // Write to xml file
        internal static void WriteXmlSetting(string path, string key, string value)
        {
            // Sets the attribute on the matching element, or appends a new element carrying key
            // and value. It loads from path as given but saves to the startup folder combined with
            // path.
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.XmlResolver = null;

            try
            {
                document.Load(path);
                System.Xml.XmlNode root = document.SelectSingleNode(Strings.jg(734));
                System.Xml.XmlElement element = (System.Xml.XmlElement)root.SelectSingleNode(Strings.jg(764) + key + Strings.jg(792));

                if ((element != null))
                {
                    element.SetAttribute(Strings.jg(800), value);
                }
                else
                {
                    System.Xml.XmlElement newElement = document.CreateElement(Strings.jg(814));
                    newElement.SetAttribute(Strings.jg(824), key);
                    newElement.SetAttribute(Strings.jg(800), value);
                    root.AppendChild(newElement);
                }

                document.Save(System.Windows.Forms.Application.StartupPath + Strings.jg(834) + path);
            }
            catch (System.Xml.XmlException ex)
            {
                ShowMessage(ex.Message);
            }
        }

        // Return version of client
        private static string GetRemoteVersion(string url)
        {
            // Returns the attribute of the first element with the version name: empty on a
            // WebException and null when that attribute is missing, both of which the Load handler
            // treats as no version.
            string version = "";
            string listUrl = url + Strings.jg(392);

            try
            {
                // Access XML file on the server to read the version
                System.Net.WebClient client = new System.Net.WebClient();
                System.IO.Stream stream = client.OpenRead(listUrl);
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream);
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.Name == Strings.jg(840))
                    {
                        version = reader.GetAttribute(Strings.jg(864));
                        break;
                    }
                }

                // close the XML reader and stream reader
                reader.Close();
                stream.Close();
            }
            catch (System.Net.WebException ex)
            {
                ShowMessage(ex.Message);
            }

            return version;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Flag to stop downloading
            cancelRequested = true;
        }

        /// <summary>
        /// On error the message is shown and, unless cancelled, the client starts with whatever
        /// files are already in place. On success the staged file replaces the target, its size
        /// from the last progress event joins downloadedBytes, and the next file starts while
        /// fileIndex is below the number of names.
        /// </summary>
        private void WebClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ShowMessage(e.Error.Message);
                // A cancel has started the client already
                if (!e.Cancelled)
                    StartClient();
            }
            else
            {
                // Replace the existing file with the downloaded one
                if (System.IO.File.Exists(System.Windows.Forms.Application.StartupPath + Strings.jg(834) + currentFile))
                {
                    System.IO.File.Delete(System.Windows.Forms.Application.StartupPath + Strings.jg(834) + currentFile);
                }
                System.IO.File.Move(System.Windows.Forms.Application.StartupPath + Strings.jg(628) + currentFile, System.Windows.Forms.Application.StartupPath + Strings.jg(834) + currentFile);
                downloadedBytes += currentFileBytes;

                if (fileNames.Length > fileIndex)
                {
                    // Download the next file
                    DownloadFile(fileIndex);
                }
                else
                {
                    // All files downloaded, store the new version and run the app
                    WriteXmlSetting(Strings.jg(1062), Strings.jg(276), GetRemoteVersion(serverUrl));
                    StartClient();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the overall label and bar above the per-file pair, with the cancel button below.
        /// With no control box, minimize or maximize buttons, the cancel button is the only way to
        /// stop, and Load runs the update check before the form first shows.
        /// </summary>
        private void InitializeComponent()
        {
            this.fileProgressBar = new System.Windows.Forms.ProgressBar();
            this.fileLabel = new System.Windows.Forms.Label();
            this.totalProgressBar = new System.Windows.Forms.ProgressBar();
            this.totalLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // fileProgressBar
            // 
            this.fileProgressBar.Location = new System.Drawing.Point(14, 82);
            this.fileProgressBar.Name = Strings.jg(876);
            this.fileProgressBar.Size = new System.Drawing.Size(350, 13);
            this.fileProgressBar.TabIndex = 7;
            // 
            // fileLabel
            // 
            this.fileLabel.AutoSize = true;
            this.fileLabel.Location = new System.Drawing.Point(12, 63);
            this.fileLabel.Name = Strings.jg(904);
            this.fileLabel.Size = new System.Drawing.Size(65, 12);
            this.fileLabel.TabIndex = 6;
            this.fileLabel.Text = Strings.jg(920);
            // 
            // totalProgressBar
            // 
            this.totalProgressBar.Location = new System.Drawing.Point(14, 37);
            this.totalProgressBar.Name = Strings.jg(934);
            this.totalProgressBar.Size = new System.Drawing.Size(350, 13);
            this.totalProgressBar.TabIndex = 5;
            // 
            // totalLabel
            // 
            this.totalLabel.AutoSize = true;
            this.totalLabel.Location = new System.Drawing.Point(12, 18);
            this.totalLabel.Name = Strings.jg(962);
            this.totalLabel.Size = new System.Drawing.Size(77, 12);
            this.totalLabel.TabIndex = 4;
            this.totalLabel.Text = Strings.jg(978);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(289, 113);
            this.cancelButton.Name = Strings.jg(998);
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 8;
            this.cancelButton.Text = Strings.jg(1016);
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // UpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(378, 152);
            this.ControlBox = false;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.fileProgressBar);
            this.Controls.Add(this.fileLabel);
            this.Controls.Add(this.totalProgressBar);
            this.Controls.Add(this.totalLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = Strings.jg(1024);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Strings.jg(1040);
            this.TopMost = true;
            this.Load += new System.EventHandler(this.UpdateForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
