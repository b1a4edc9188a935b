/*
 * Builds the playback side panel that queues snapshot and time-lapse exports for the selected
 * camera. Init registers for camera-change, playback-time and license messages. It then reads the
 * current camera and license and hands this control to the background plugin; Close unregisters
 * the same three receivers. Timeline messages fill the From, To and Duration labels, and every
 * input change reruns the rule that enables the export button. On export, createExportDataTable
 * parses the label text back into times and lists one row per snapshot; those rows and the folder
 * and time-lapse options go into an ExportTask queued on SyvaNexBackgroundPlugin.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Util;
using System.Windows.Controls;
using System.Globalization;
using SyvaNex.Background;
using System.Xml;
using System.IO;


namespace SyvaNex.Client
{
    /// <summary>
    /// Interaction logic for SyvaNexSidePanelWpfUserControl.xaml
    /// </summary>
    public partial class SyvaNexSidePanelWpfUserControl : SidePanelWpfUserControl
    {
        private object _selectedCameraChangedReceiver;
        /// <summary>
        /// Receiver tokens are kept so that Close can unregister exactly the receivers that Init
        /// registered.
        /// </summary>
        private object _timelineSelectedIntervalReceiver = null;
        private DateTime _currentShownTime = DateTime.MinValue;
        /// <summary>
        /// Stays null until a camera id resolves through Configuration. Both the export button rule
        /// and the export itself depend on it.
        /// </summary>
        private Item _selectedItem;
        private object _licenseChangedReceiver;
        /// <summary>
        /// Starts true on every license load and becomes false only when the license check passes.
        /// The value is copied into each ExportTask.
        /// </summary>
        private bool _isTrial;
        /// <summary>
        /// Latest timeline selection. It is overwritten on every playback-time message.
        /// </summary>
        private TimeInterval _timeInterval=null;
        /// <summary>
        /// Captured once in Init. The same patterns format the labels and the export rows, so the
        /// label text can be parsed back with the current culture.
        /// </summary>
        private DateTimeFormatInfo _dateTimeFormat;
        /// <summary>
        /// Stays null until a folder is picked. A null value keeps the export button disabled.
        /// </summary>
        private string _savePath = null;

        public SyvaNexSidePanelWpfUserControl()
        {
            InitializeComponent();
        }
        public override void Init()
        {
            EnvironmentManager.Instance.Log(false, "SyvaNex", "Init - Started");
            // The handler named for the selected interval listens to
            // PlaybackCurrentTimeIndication, so the interval labels refresh whenever playback time
            // is reported.
            _selectedCameraChangedReceiver = EnvironmentManager.Instance.RegisterReceiver(SelectedCameraChangedHandler, new MessageIdFilter(MessageId.SmartClient.SelectedCameraChangedIndication));
            _timelineSelectedIntervalReceiver = EnvironmentManager.Instance.RegisterReceiver(TimelineSelectedIntervalHandler, new MessageIdFilter(MessageId.SmartClient.PlaybackCurrentTimeIndication));
            EnvironmentManager.Instance.Log(false, "SyvaNex", "_selectedCameraChangedReceiver Set");
            
            EnvironmentManager.Instance.Log(false, "SyvaNex", "Set initially selected camera if relevant");

            _licenseChangedReceiver = EnvironmentManager.Instance.RegisterReceiver(LicenseChangedHandler, new MessageIdFilter(SyvaNexDefinition.LicenseChanged));

            _dateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;
            EnvironmentManager.Instance.Log(false, "SyvaNex", "Get Date and Time Format Info");

            // Asks the client for the camera selected when the panel opens. A reply that is not an
            // FQID becomes null through the 'as' cast. With a null id, SetSelectedItem keeps the
            // current item, which is still null here.
            Collection<object> result =
            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(MessageId.SmartClient.GetSelectedCameraRequest));
            if (result != null && result.Count > 0)
            {
                EnvironmentManager.Instance.Log(false, "SyvaNex", "result = " + result[0].ToString());
                
                SetSelectedItem(result[0] as FQID);

            }
            else
            {
                SetSelectedItem(null);
            }

            LoadLicense();
            // Publishes this instance through a static on the background plugin so background code
            // can reach it, for example to call ShowStatus.
            SyvaNexBackgroundPlugin.UserControl = this;

        }

        /// <summary>
        /// Reads the key from License.xml under the common application data folder. A missing file,
        /// an empty key or any exception leaves the panel in trial mode. In those cases the label
        /// is left as it was. A missing LicenseKey node throws and is only logged.
        /// </summary>
        private void LoadLicense()
        {
            //Get the license details from the XML file and validate
            _isTrial = true;
           
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALLENIA\\SyvaNex\\License.xml"))
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALLENIA\\SyvaNex\\License.xml");
                    var node = doc.DocumentElement.SelectSingleNode("/Settings/LicenseKey");
                    if (!String.IsNullOrEmpty(node.InnerText))
                    {
                        // License.SetLicense must run before LicenseObject.IsValid is read,
                        // because the validity check is made against the key passed here.
                        License.SetLicense(node.InnerText);
                        if (LicenseObject.IsValid)
                        {
                            _isTrial = false;
                            lblLicensedTo.Content = "Licensed To: " + LicenseObject.LicensedTo;
                        }
                        else
                        {
                            lblLicensedTo.Content = "Licensed To: Trial License";
                        }
                    }
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(false, "SyvaNex - LoadLicense", ex.Message);
                }

            }
        }
        /// <summary>
        /// Runs on every SelectedCameraChangedIndication. The new camera comes from the message's
        /// RelatedFQID.
        /// </summary>
        private object SelectedCameraChangedHandler(Message message, FQID destination, FQID source)
        {
            SetSelectedItem(message.RelatedFQID);
            return null;
        }

        /// <summary>
        /// A null id keeps the previously selected item rather than clearing it. The camera box is
        /// emptied while no item is set, also after an id that the configuration cannot resolve.
        /// </summary>
        private void SetSelectedItem(FQID selectedItemId)
        {
            EnvironmentManager.Instance.Log(false, "SyvaNex", "SetSelectedItem");
            if (selectedItemId != null)
            {
                _selectedItem = Configuration.Instance.GetItem(selectedItemId);
                EnvironmentManager.Instance.Log(false, "SyvaNex", "SelectedItem = " + _selectedItem?.Name);
            }
            if (_selectedItem != null)
            {
                txtSelectedCamera.Text = _selectedItem.Name;
            }
            else
            {
                txtSelectedCamera.Text = "";
            }
        }

        /// <summary>
        /// Re-reads the license file whenever a LicenseChanged message arrives, so the trial flag
        /// and label follow license updates without reopening the panel.
        /// </summary>
        private object LicenseChangedHandler(VideoOS.Platform.Messaging.Message message, FQID destination, FQID source)
        {
            LoadLicense();
            return null;
        }

        /// <summary>
        /// Playback-time indications carry no interval, so the handler asks for it with
        /// GetTimelineSelectedIntervalRequest and takes the first reply as the TimeInterval.
        /// </summary>
        private object TimelineSelectedIntervalHandler(VideoOS.Platform.Messaging.Message message, FQID destination, FQID source)
        {
            Collection<object> result =
            EnvironmentManager.Instance.SendMessage(new VideoOS.Platform.Messaging.Message(MessageId.SmartClient.GetTimelineSelectedIntervalRequest));

            _timeInterval = (TimeInterval)result.First();

            // The date is compared in invariant format with the date of DateTime.MinValue. An
            // unset start leaves the From label empty, which keeps the export button disabled.
            if (_timeInterval.StartTime.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) != "01/01/0001")
            {
                // This local short date and time text is parsed again by createExportDataTable, so
                // the two formats must stay in step.
                lblFromData.Content = _timeInterval.StartTime.ToLocalTime().ToString(_dateTimeFormat.ShortDatePattern + " " + _dateTimeFormat.ShortTimePattern);
            }
            else
            {
                lblFromData.Content = "";
            }

            // An unset end clears both the To and Duration labels.
            if (_timeInterval.EndTime.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) != "01/01/0001")
            {
                lblToData.Content = _timeInterval.EndTime.ToLocalTime().ToString(_dateTimeFormat.ShortDatePattern + " " + _dateTimeFormat.ShortTimePattern);
                string Days = "";
                string Hours = "";
                string Minutes = "";

                // Only days, hours and minutes are shown, and each unit is singular only at
                // exactly 1. Example: 1 day 2 h 30 min gives "1 Day, 2 Hours, 30 Minutes"; a zero
                // span gives "0 Days, 0 Hours, 0 Minutes".
                if (_timeInterval.Duration.Days == 1)
                    Days = _timeInterval.Duration.Days.ToString() +" Day, ";
                else
                    Days = _timeInterval.Duration.Days.ToString() + " Days, ";
                if (_timeInterval.Duration.Hours == 1)
                    Hours = _timeInterval.Duration.Hours.ToString() +" Hour, ";
                else
                    Hours = _timeInterval.Duration.Hours.ToString() + " Hours, ";
                if (_timeInterval.Duration.Minutes == 1)
                    Minutes = _timeInterval.Duration.Minutes.ToString()+ " Minute";
                else
                    Minutes = _timeInterval.Duration.Minutes.ToString() + " Minutes";

                lblDurationData.Content = Days + Hours + Minutes;
            }
            else
            {
                lblToData.Content = "";
                lblDurationData.Content = "";
            }


            // The labels may have changed, so the export button rule runs again.
            SetExportButton();
            return null;
        }
        /// <summary>
        /// Enables export only when a camera and a folder are set and the first images-per-hour
        /// entry is not selected. Both date labels must also be non-empty. With time lapse ticked,
        /// the interval must also be past its first entry. Any exception, such as a label whose
        /// Content is still null, is logged and leaves the button as it was.
        /// </summary>
        private void SetExportButton()
        {
            try
            {
                // Null checks allow for controls that do not exist yet while the XAML is loading
                // and selection events fire.
                if (ckbTimeLapse != null && ckbTimeLapse.IsChecked == true)
                {

                    if (_selectedItem != null && _savePath != null && cbImagesPerHour.SelectedIndex != 0 && lblFromData.Content.ToString() != "" && lblToData.Content.ToString() != "" && cbTimeLapseInterval.SelectedIndex != 0)
                        btnExport.IsEnabled = true;
                    else
                    {
                        if (btnExport != null)
                            btnExport.IsEnabled = false;
                    }
                }
                else
                {
                    if (_selectedItem != null && _savePath != null && cbImagesPerHour.SelectedIndex != 0 && lblFromData.Content.ToString() != "" && lblToData.Content.ToString() != "")
                        btnExport.IsEnabled = true;
                    else
                    {
                        if (btnExport != null)
                            btnExport.IsEnabled = false;
                    }
                }

            }
            catch(Exception ex)
            {
                EnvironmentManager.Instance.Log( true, "SyvaNex", "Error setting export button: " + ex.Message);
            }
        }


        /// <summary>
        /// Unregisters the same three receivers that Init registered. Otherwise the handlers would
        /// keep running against a closed panel.
        /// </summary>
        public override void Close()
        {
            EnvironmentManager.Instance.UnRegisterReceiver(_selectedCameraChangedReceiver);
            EnvironmentManager.Instance.UnRegisterReceiver(_timelineSelectedIntervalReceiver);
            EnvironmentManager.Instance.UnRegisterReceiver(_licenseChangedReceiver);
        }

        /// <summary>
        /// The include-from and include-to boxes only matter while this is ticked;
        /// createExportDataTable reads them only in that case.
        /// </summary>
        private void ckbIncludeHours_Checked(object sender, RoutedEventArgs e)
        {
            cbIncludeFrom.IsEnabled = true;
            cbIncludeTo.IsEnabled = true;
        }

        private void ckbIncludeHours_Unchecked(object sender, RoutedEventArgs e)
        {
            cbIncludeFrom.IsEnabled = false;
            cbIncludeTo.IsEnabled = false;
        }

        private void btnSelectDestFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Cancelling the dialog keeps the previous folder and the current button state.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _savePath = dialog.SelectedPath;
                // The chosen path is shown on the button itself.
                btnSelectDestFolder.Content = _savePath;
                SetExportButton();
            }
        }

        private void cbImagesPerHour_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetExportButton();
        }

        /// <summary>
        /// Enables the time-lapse options and repeats the time-lapse branch of SetExportButton
        /// inline, without its try block.
        /// </summary>
        private void ckbTimeLapse_Checked(object sender, RoutedEventArgs e)
        {
            if (cbTimeLapseInterval != null) cbTimeLapseInterval.IsEnabled = true;
            if (ckbKeepSnaps != null) ckbKeepSnaps.IsEnabled = true;
            if (_selectedItem != null && _savePath != null && cbImagesPerHour.SelectedIndex != 0 && lblFromData.Content.ToString() != "" && lblToData.Content.ToString() != "" && cbTimeLapseInterval.SelectedIndex != 0)
                btnExport.IsEnabled = true;
            else
            {
                if (btnExport != null)
                    btnExport.IsEnabled = false;
            }
        }

        /// <summary>
        /// Disables the time-lapse options and applies the non-time-lapse rule from SetExportButton
        /// inline.
        /// </summary>
        private void ckbTimeLapse_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cbTimeLapseInterval != null) cbTimeLapseInterval.IsEnabled = false;
            if (ckbKeepSnaps != null) ckbKeepSnaps.IsEnabled = false;
            if (_selectedItem != null && _savePath != null && cbImagesPerHour.SelectedIndex != 0 && lblFromData.Content.ToString() != "" && lblToData.Content.ToString() != "")
                btnExport.IsEnabled = true;
            else
            {
                if (btnExport != null)
                    btnExport.IsEnabled = false;
            }
        }

        private void cbTimeLapseInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetExportButton();
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Warns when the license expiry is within 14 days of now or already past. An expiry
            // whose date is that of DateTime.MinValue gets the license-required message instead.
            // Either way only a message box is shown, and the export goes ahead.
            if (LicenseObject.Expiry.ToLocalTime() <= DateTime.Now.AddDays(14).ToLocalTime())
            {
                DateTimeFormatInfo d = CultureInfo.CurrentCulture.DateTimeFormat;
                if (LicenseObject.Expiry.ToLocalTime().ToString("dd/MM/yyyy") != "01/01/0001")
                    MessageBox.Show("The Time Lapse Plugin License Expiry Date: " + LicenseObject.Expiry.ToLocalTime().ToString(d.ShortDatePattern) + "\n\r" + "\n\r" + "Please contact info@vendor.example to renew the license", "GALLENIA Time Lapse Plugin License Expiry Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                    MessageBox.Show("The Time Lapse Plugin requires a license. \n\r" + "\n\r" + "Please contact info@vendor.example for a license", "GALLENIA Time Lapse Plugin License Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
                

            EnvironmentManager.Instance.Log(false, "SyvaNex", "Starting Export");
            EnvironmentManager.Instance.Log(false, "SyvaNex", "Create Datatable");
            DataTable dtExport = createExportDataTable();

            // Task-panel message for the export. The fresh Guid gives each export its own
            // MessageId. It starts Active at 0 progress, cannot be closed and offers a Cancel
            // button.
            SmartClientMessageData smartClientMessageData = new SmartClientMessageData();
            smartClientMessageData.MessageId = Guid.NewGuid().ToString();
            smartClientMessageData.IsClosable = false;
            smartClientMessageData.Message = "Exporting....";
            smartClientMessageData.MessageType = SmartClientMessageDataType.TaskPanel;
            smartClientMessageData.TaskState = SmartClientMessageDataTaskState.Active;
            smartClientMessageData.ButtonText = "Cancel";
            smartClientMessageData.TaskProgress = 0;
            EnvironmentManager.Instance.Log(false, "SyvaNex", "_smartClientMessageData.MessageId  = " + smartClientMessageData.MessageId);

            string timelapseFileName;
            string timeLapseInterval;
            bool createTimeLapse;
            bool keepSnaps;    

            // With time lapse off, the file name and interval are "-" placeholders and snapshots
            // are always kept, since they are the only output.
            if (ckbTimeLapse.IsChecked == false)
            {
                timelapseFileName = "-";
                timeLapseInterval = "-";
                createTimeLapse = false; //Only create the timelapse if the option is ticked
                keepSnaps = true; 
            }
            else
            {
                createTimeLapse = true; //Only create the timelapse if the option is ticked
                // The video name is built from the camera box text, the From and To labels, and
                // the images-per-hour and interval texts.
                timelapseFileName = getExportFileName(txtSelectedCamera.Text, lblFromData.Content.ToString(), lblToData.Content.ToString(), cbImagesPerHour.Text, cbTimeLapseInterval.Text);
                timeLapseInterval = cbTimeLapseInterval.Text;

                if (ckbKeepSnaps.IsChecked == false)
                {
                    keepSnaps = false;
                }
                else
                {
                    keepSnaps = true;//Default is to keep snapshots
                }
            }


            // No task is queued without a camera. The table above is still built first.
            if (_selectedItem != null)
            {
                var exportTask = new ExportTask
                {
                    Item = _selectedItem,
                    DTExport = dtExport,
                    FolderPath = _savePath,
                    TimelapseFileName = timelapseFileName,
                    CreateTimeLapse = createTimeLapse,
                    TimeLapseInterval = timeLapseInterval,
                    KeepSnapshots = keepSnaps,
                    IsTrial = _isTrial,
                    TimeLapseMessageData = smartClientMessageData

                };
                SyvaNexBackgroundPlugin.AddTask(exportTask);
            }
        }
        /// <summary>
        /// Turns the From and To labels into a two-column table of snapshot times. Each row holds
        /// ExportDT and a FileName made from the camera name and a minute stamp. Rows are one step
        /// apart from the start, with one more row at the end when the range is not a whole number
        /// of steps. Optional weekend and hours filters drop rows.
        /// </summary>
        private DataTable createExportDataTable()
        {
            DataTable dtExport = new DataTable();
            DataColumn dtExportDT = new DataColumn("ExportDT");
            DataColumn dtFileName = new DataColumn("FileName");
            dtExport.Columns.Add(dtExportDT);
            dtExport.Columns.Add(dtFileName);

            // Parses the label text with the current culture. This relies on the labels having
            // been written with the current culture's short date and time patterns, so times have
            // minute precision.
            DateTime startDT = Convert.ToDateTime(lblFromData.Content.ToString());
            DateTime endDT = Convert.ToDateTime(lblToData.Content.ToString());

            //Time Format HH:mm:00

            int stepMinutes = 60 / Convert.ToInt32(cbImagesPerHour.Text);

            //Get the number of minutes between dates
            int minutesBetween = (int)(endDT - startDT).TotalMinutes;

            //How many's does this divide in to and what is the remainder...
            int divideNumber = minutesBetween / stepMinutes;
            // The step is 60 divided by images per hour. Every choice in the list divides 60
            // exactly; for example, 4 per hour gives a 15-minute step. Worked example: 100
            // minutes at a 15-minute step gives divideNumber 6, nearEnd 90 and remainUntilEnd
            // 10. The loop then writes 7 rows, at 0, 15, ... 90 minutes.
            int nearEnd = divideNumber * stepMinutes;
            // If the range is zero minutes, divideNumber and remainUntilEnd are both 0, so only
            // the start row is tried.
            int remainUntilEnd = minutesBetween - nearEnd;

            TimeSpan TimeInclFrom = new TimeSpan(0, 0, 0);
            TimeSpan TimeInclTo = new TimeSpan(0, 0, 0);
            bool includeSpansMidnight = false;


            // With hours filtering on, the two boxes are ordered so that TimeInclFrom is not later
            // than TimeInclTo. When from is not earlier than to, the window wraps midnight.
            // Example: from 22:00, to 06:00 gives bounds 06:00 and 22:00 with the span flag set.
            // Equal times also take the wrapping branch.
            if (ckbIncludeHours.IsChecked == true)
            {

                DateTime from = Convert.ToDateTime(cbIncludeFrom.SelectedValue.ToString());
                DateTime to = Convert.ToDateTime(cbIncludeTo.SelectedValue.ToString());
                if (from < to)
                {
                    TimeInclFrom = new TimeSpan(from.Hour, from.Minute, 0);

                    TimeInclTo = new TimeSpan(to.Hour, to.Minute, 0);
                }
                else
                {
                    TimeInclFrom = new TimeSpan(to.Hour, to.Minute, 0);

                    TimeInclTo = new TimeSpan(from.Hour, from.Minute, 0);
                    includeSpansMidnight = true;
                }
            }


            //Rows are added one step apart
            for (int i = 0; i < divideNumber + 1; i++)
            {
                //Do we exclude the weekends or certain hours from the export?
                bool includeRow = true;
                DataRow row = dtExport.NewRow();
                // The stored text always uses seconds of 00, and it follows the same culture
                // pattern as the labels.
                row["ExportDT"] = startDT.ToString(_dateTimeFormat.ShortDatePattern + " HH:mm:00");

                row["FileName"] = getExportFileName(_selectedItem.Name, startDT.ToString("yyyyMMddHHmm"));

                if (ckbExcludeWeekends.IsChecked == true)
                {
                    // DayOfWeek.ToString gives the enum name, so this check does not depend on the
                    // UI language.
                    if (startDT.DayOfWeek.ToString() == "Saturday" || startDT.DayOfWeek.ToString() == "Sunday")
                        includeRow = false;
                }

                if (ckbIncludeHours.IsChecked == true)
                {
                    TimeSpan TimeRow = new TimeSpan(startDT.Hour, startDT.Minute, 0);
                    // For a wrapping window, rows from TimeInclFrom to TimeInclTo inclusive are
                    // dropped. In the 22:00 to 06:00 example, 06:00 through 22:00 are excluded, so
                    // 22:00 itself is dropped and 05:45 is kept. Otherwise rows outside the
                    // inclusive window are dropped.
                    if (includeSpansMidnight)
                    {
                        if (TimeRow >= TimeInclFrom && TimeRow <= TimeInclTo)
                            includeRow = false;
                    }
                    else
                    {
                        if (TimeRow < TimeInclFrom || TimeRow > TimeInclTo)
                            includeRow = false;
                    }

                }
                if (includeRow)
                    dtExport.Rows.Add(row);
                // Time advances even for a dropped row, so filtering never shifts later rows.
                startDT = startDT.AddMinutes(stepMinutes);
            }
            // When the range is not a whole number of steps, one more row is tried at the end time
            // (100 minutes in the example above). The same weekend and hours filters apply.
            if (remainUntilEnd != 0)
            {
                // The end row uses the same format, file name and filters as the loop rows.
                startDT = endDT;
                bool includeRow = true;
                if (ckbExcludeWeekends.IsChecked == true)
                {
                    if (startDT.DayOfWeek.ToString() == "Saturday" || startDT.DayOfWeek.ToString() == "Sunday")
                        includeRow = false;
                }

                if (ckbIncludeHours.IsChecked == true)
                {
                    TimeSpan TimeRow = new TimeSpan(startDT.Hour, startDT.Minute, 0);
                    if (includeSpansMidnight)
                    {
                        if (TimeRow >= TimeInclFrom && TimeRow <= TimeInclTo)
                            includeRow = false;
                    }
                    else
                    {

                        if (TimeRow < TimeInclFrom || TimeRow > TimeInclTo)
                            includeRow = false;
                    }
                }


                if (includeRow)
                {
                    DataRow row = dtExport.NewRow();
                    row["ExportDT"] = startDT.ToString(_dateTimeFormat.ShortDatePattern + " HH:mm:00");
                    row["FileName"] = getExportFileName(_selectedItem.Name, startDT.ToString("yyyyMMddHHmm"));
                    dtExport.Rows.Add(row);
                }
            }
            return dtExport;
        }
        /// <summary>
        /// Snapshot name: every invalid file-name character and every space becomes '-', then "-"
        /// and the stamp are appended. Example: camera "Front Door" with stamp S gives
        /// "Front-Door-S".
        /// </summary>
        private string getExportFileName(string cameraName, string start)
        { 
            char[] invalids = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalids)
            {
                cameraName = cameraName.Replace(invalidChar, '-')
                                .Replace(' ', '-');
            }

            string sourceFileName = cameraName.Trim() + "-" + start;
            return sourceFileName;
        }
        /// <summary>
        /// Video name: invalid characters become '-' but spaces are kept. '/' and ':' in the label
        /// times become '-'. Example: camera "Cam", 4 per hour, interval "10" gives "Cam -
        /// &lt;start&gt; - &lt;end&gt; (4iph - 10int).mp4".
        /// </summary>
        private string getExportFileName(string cameraName, string start, string end, string iph, string interval)
        {
            //Temp File Name
            char[] invalids = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalids)
            {
                cameraName = cameraName.Replace(invalidChar, '-');
            }

            string sourceFileName = cameraName.Trim() + " - " + start.Replace('/', '-').Replace(':', '-') + " - " + end.Replace('/', '-').Replace(':', '-') + " (" + iph + "iph - " + interval + "int).mp4";
            return sourceFileName;
        }

        /// <summary>
        /// When called off the UI thread, it re-invokes itself through Dispatcher.BeginInvoke, so
        /// the worker does not wait for the UI thread, which may be waiting in the background
        /// plug-in's Close for the worker.
        /// </summary>
        internal void ShowStatus(string status, int percent)
        {
            if (!CheckAccess()) //Not on correct thread, must invoke call
            {
                // BeginInvoke queues the same call on the UI thread, where CheckAccess succeeds
                // and the label is set. The percent value is passed through but not shown.
                Dispatcher.BeginInvoke(new Action(() => ShowStatus(status, percent)));
            }
            else
            {
                lblMessage.Content = status;
            }
        }

    }
}

namespace SyvaNex.Background
{
    //Temporary Class to support messaging between threads
    class ExportTask
    {
        /// <summary>
        /// Filled by btnExport_Click on the UI thread and handed to
        /// SyvaNexBackgroundPlugin.AddTask. DTExport rows carry ExportDT and FileName.
        /// </summary>
        internal Item Item { get; set; }
        /// <summary>
        /// Folder chosen in the panel. Snapshots and the video are written under it.
        /// </summary>
        internal string FolderPath { get; set; }
        internal DataTable DTExport { get; set; }
        /// <summary>
        /// Holds "-" when no time lapse is requested; otherwise it holds the .mp4 name built from
        /// the labels.
        /// </summary>
        internal string TimelapseFileName { get; set; }
        internal bool CreateTimeLapse { get; set; }
        /// <summary>
        /// The interval combo box text as shown, or "-" when time lapse is off.
        /// </summary>
        internal string TimeLapseInterval { get; set; }
        /// <summary>
        /// Always true when time lapse is off, since the snapshots are then the only output.
        /// </summary>
        internal bool KeepSnapshots { get; set; }
        /// <summary>
        /// Trial state as it was when the export was queued. Later license changes do not update a
        /// queued task.
        /// </summary>
        internal bool IsTrial { get; set; }
        /// <summary>
        /// Task-panel message created per export, carrying its own Guid MessageId.
        /// </summary>
        internal SmartClientMessageData TimeLapseMessageData { get; set; }
        internal bool IsLicensed { get; set; }
        internal string LicensedTo { get; set; }
    }

    //Temporary Class to support messaging between threads
    class ExportResult
    {
        internal string CameraName { get; set; }
        internal string ImagesPath { get; set; }
        internal string VideoOutputPath { get; set; }
        internal string TimelapseFileName { get; set; }
        internal string TimeLapseInterval { get; set; }
        internal bool KeepSnapshots { get; set; }
        internal bool IsLicensed { get; set; }
        internal string LicensedTo { get; set; }
    }

    class CompletedExport
    {
        internal object MessageId { get; set; }
        internal string VideoFile { get; set; }
    }

    /// <summary>
    /// Each instance gets a new object as its MessageId, so identity can be compared by reference.
    /// </summary>
    internal class UserMessage : System.ComponentModel.INotifyPropertyChanged
    {
        public object MessageId { get; private set; }
        /// <summary>
        /// Starting with an empty delegate lets OnPropertyChanged raise the event without a null
        /// check, even when there are no subscribers.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

        public UserMessage()
        {
            MessageId = new object();
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }
}
