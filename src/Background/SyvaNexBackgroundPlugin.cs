/*
 * Runs one worker thread inside the Smart Client that takes export jobs from a static queue filled
 * through AddTask. For each job it turns the rows of the job's DataTable into JPEG snapshots taken
 * from a camera. The snapshots are either written straight into a folder, or collected in a
 * temporary folder and passed to Util.CreateVideo to make a time-lapse video. Progress, failure
 * and completion are reported by changing the job's TimeLapseMessageData and sending it again as a
 * Smart Client message command. Button clicks on those entries come back through a registered
 * receiver, which either raises the shared _stop flag or opens a finished video. Init must run
 * first to register the receiver and start the worker, and Close raises both flags, waits for the
 * worker and unregisters the receiver.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;

using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;

using SyvaNex;
using SyvaNex.Client;


namespace SyvaNex.Background
{
    /// <summary>
    /// Background plugin for SyvaNex.
    /// This plugin is loaded in the Smart Client process - please be careful to
    /// minimize CPU load.
    /// </summary>
    public class SyvaNexBackgroundPlugin : BackgroundPlugin 
    {
        /// <summary>
        /// Worker started in Init; Run sets it to null on exit, and Close joins it only while it is
        /// still set.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Job the worker is processing. It is written only by Run but read from other threads by
        /// the button receiver and Close. It keeps the last job taken until the next pass of the
        /// loop clears it, including through the 2 second sleep.
        /// </summary>
        private ExportTask _currentTask;
        /// <summary>
        /// Static FIFO queue shared by every instance; AddTask appends and Run removes index 0,
        /// both under a lock on the list itself.
        /// </summary>
        private static List<ExportTask> _exportTasks = new List<ExportTask>();

        /// <summary>
        /// Registration token from Init, handed back to UnRegisterReceiver in Close.
        /// </summary>
        private object _smartClientMessageButtonClickedIndicationReceiver;
        /// <summary>
        /// _x, _y and _fontSize are reset to 100, 15 and 50 at the start of each job; the trial
        /// branches add 10 to _x and 5 to _y per saved image and pass all three to SaveTrialImage.
        /// </summary>
        private int _x;
        private int _y;
        private float _fontSize;

        // Store a list of completed exports, so a open video button can be provided to user
        private List<CompletedExport> _completedExports;

        //Singleton instance so that background thread can share class level varable ie progress bar
        internal static SyvaNexSidePanelWpfUserControl UserControl { get; set; }

        internal static string VideoFile { get; set; }

        /// <summary>
        /// Queues a job for the worker; jobs run one at a time in the order they were added.
        /// </summary>
        internal static void AddTask(ExportTask exTask)
        {
            lock (_exportTasks)
            {
                _exportTasks.Add(exTask);
            }
        }

        /// <summary>
        /// Specifies Guid for this plugin - must be equal to the Guid provided in the PluginDefinition.
        /// </summary>
        public override Guid Id
        {
            get { return SyvaNexDefinition.SyvaNexBackgroundPlugin; }
        }

        /// <summary>
        /// Specifies the name of the plugin.
        /// </summary>
        public override string Name
        {
            get { return "GALLENIA Time Lapse Background Plugin"; }
        }

        /// <summary>
        /// This method is called when the plugin is loaded. 
        /// Do any subscription to messages here.
        /// </summary>
        public override void Init()
        {
            // The filter passes only button-click indications, so this receiver sees clicks on
            // Smart Client message entries such as the Open button set on a finished export.
            _smartClientMessageButtonClickedIndicationReceiver = EnvironmentManager.Instance.RegisterReceiver(
            new MessageReceiver(SmartClientMessageButtonClickedIndicationReceiver),
            new MessageIdFilter(MessageId.SmartClient.SmartClientMessageButtonClickedIndication));

            _completedExports = new List<CompletedExport>();

            // Close leaves both flags true, so they are cleared here before the worker starts;
            // otherwise Run would leave its loop on the first check.
            _stop = false;
            _closing = false;
            // Left as a foreground thread, the default, so it keeps running until _closing ends
            // the loop in Run.
            _thread = new Thread(Run);
            _thread.Name = "GALLENIA Time Lapse Background Thread";
            _thread.Start();
        }

        /// <summary>
        /// Handles clicks on Smart Client message buttons, where message.Data carries the id of the
        /// clicked entry. While a job is current, only that job's id is matched, and a match
        /// cancels it. With no current job, the id is looked up among completed exports and the
        /// matching video is opened through the shell. Always returns null.
        /// </summary>
        private object SmartClientMessageButtonClickedIndicationReceiver(VideoOS.Platform.Messaging.Message message, FQID sender, FQID related)
        {
            EnvironmentManager.Instance.Log(false, "SyvaNex", "Cancel Message = " + message.Data?.ToString());

            if (message.Data != null)
            {
                // If current task is matching us then close it. The worker may clear _currentTask
                // at any time, so it is read once.
                ExportTask currentTask = _currentTask;
                if (currentTask != null)
                {
                    // A match raises the shared _stop flag; the worker sees it before its next row
                    // and takes the cancel path, which deletes what that job has written.
                    if (currentTask.TimeLapseMessageData.MessageId == message.Data)
                    {
                        _stop = true;
                        // This interim Failure state with no button is sent at once; the worker
                        // may overwrite it with its own message when it reaches its cancel block.
                        currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Failure;
                        currentTask.TimeLapseMessageData.Message = "Cancelling export...";
                        currentTask.TimeLapseMessageData.ButtonText = "";
                        SendSmartClientMessageCommand(currentTask.TimeLapseMessageData.MessageId, currentTask.TimeLapseMessageData);
                    }
                }
                else
                {
                    // Check if a completed export is open
                    foreach (CompletedExport compEx in _completedExports)
                    {
                        // The loop does not stop at the first match; each entry with this id
                        // starts its own process.
                        if (compEx.MessageId == message.Data)
                        {
                            // UseShellExecute lets Windows open the video path with the
                            // application associated with its file type.
                            var fileToOpen = new System.Diagnostics.ProcessStartInfo()
                            {
                                FileName = compEx.VideoFile,
                                UseShellExecute = true
                            };
                            System.Diagnostics.Process.Start(fileToOpen);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Wraps the data in a SmartClientMessageCommand and sends it through EnvironmentManager;
        /// messageId is only logged, and the entry is described entirely by smartClientMessageData.
        /// </summary>
        private void SendSmartClientMessageCommand(object messageId, SmartClientMessageData smartClientMessageData)
        {
            // Logging
            EnvironmentManager.Instance.Log(false, "GALLENIA Time Lapse background Task", "Send Message - MessageId = " + messageId);

            // Send message command that will result in a task item in the Smart Client Message Command window
            Message message = new Message(MessageId.SmartClient.SmartClientMessageCommand, smartClientMessageData);
            EnvironmentManager.Instance.SendMessage(message);
        }

        /// <summary>
        /// Close will be called when the plugin is unloaded. 
        /// Do any required closing/releasing of resources here.
        /// </summary>
        public override void Close()
        {
            // Cancels the current task, ends the worker loop and waits for the worker to finish.
            _closing = true;
            // _stop is raised too so a job in progress leaves its row loop through the cancel
            // block; Join then waits for the loop to end, including its remaining 2 second sleep.
            _stop = true;
            if (_thread != null)
                _thread.Join();        
            // After Join, _currentTask still holds the last job taken, even one that has already
            // finished, and it is sent again as closable and Completed.
            if (_currentTask != null)
            {
                _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Completed;
                _currentTask.TimeLapseMessageData.ButtonText = "";
                _currentTask.TimeLapseMessageData.IsClosable = true;
                SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Task Completed
            }

            // Unregistered last, after the worker has exited.
            EnvironmentManager.Instance.UnRegisterReceiver(_smartClientMessageButtonClickedIndicationReceiver);
        }

        /// <summary>
        /// List of environments where this plugin should be loaded.
        /// </summary>
        public override List<EnvironmentType> TargetEnvironments
        {
            get 
            {
                return new List<EnvironmentType>{EnvironmentType.SmartClient};
            }
        }

        /// <summary>
        /// Set by the button receiver and Close on other threads, and by the worker itself on
        /// errors or low disk; the worker checks it at the top of each row.
        /// </summary>
        private bool _stop = false;
        /// <summary>
        /// Checked only at the top of each pass, so a running export reaches its own end, or its
        /// cancel block through _stop, before the loop exits.
        /// </summary>
        private bool _closing = false;

        /// <summary>
        /// Worker loop. It takes one task at a time from the shared queue, exports it, and then
        /// sleeps 2 seconds. _stop cancels the current task, and each task branch resets it to false
        /// when done. _closing, set only by Close, ends the loop.
        /// </summary>
        private void Run()
        {
            EnvironmentManager.Instance.Log(false, "SyvaNex", "Background Thread Now starting...");
            // One job runs per pass, and each pass ends with a 2 second sleep whether or not a job
            // was found.
            while (!_closing)
            {                
                // Cleared at the top of every pass so the receiver sees no current job while the
                // queue is empty.
                _currentTask = null;

                string queueLength = "";
                // Check if we have a pending export task
                lock (_exportTasks)
                {
                    // The count is read before removal, so with three queued jobs the status shows
                    // "Queue: 3" for the one now starting.
                    queueLength = "Queue: " + _exportTasks.Count;
                    if (_exportTasks.Count > 0)
                    {                        
                        // Oldest job first; removal runs under the same lock as AddTask, so a
                        // concurrent add cannot interleave with it.
                        _currentTask = _exportTasks[0];
                        _exportTasks.Remove(_currentTask);
                    }
                }
                if (_currentTask != null)
                {
                    //Pixel position for drawing on image
                    _x = 100;
                    _y = 15;
                    _fontSize = 50f;

                    // Splits the path on backslashes and uses the first part as the drive to
                    // check, e.g. "D:\Exports\Cam1" gives "D:".
                    string[] drive = _currentTask.FolderPath.Split('\\');
                    bool isDriveSizeOK = true;

                    // ShowStatus forwards to the side panel only when it is set; the percent
                    // passed here is 0.
                    ShowStatus(queueLength + " - " + _currentTask?.ToString(), 0);
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "SaveImagesWithTimeLapse - Started");
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Camera: " + _currentTask.Item.Name);
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "DataTable Rows: " + _currentTask.DTExport.Rows.Count);
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Folder Path: " + _currentTask.FolderPath);
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Create Time-Lapse: " + _currentTask.CreateTimeLapse);
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Timelapse Video Name: " + _currentTask.TimelapseFileName);
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Time Lapse Interval: " + _currentTask.TimeLapseInterval);
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Keep Snaphots: " + _currentTask.KeepSnapshots);
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "istrial: " + _currentTask.IsTrial);

                    // Checked once before the job is sent as Started, then again after every saved
                    // image in both branches.
                    isDriveSizeOK = Util.DiskSpaceOK(drive[0]);
                    EnvironmentManager.Instance.Log(false, "SyvaNex", "isDriveSizeOK: " + isDriveSizeOK);

                    // On failure the job is dropped with a closable Failure entry, and _stop is
                    // left as it was.
                    if(!isDriveSizeOK)
                    {
                        EnvironmentManager.Instance.Log(false, "SyvaNex", "isDriveSizeOK: False, Stoping process");
                        _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Failure;
                        _currentTask.TimeLapseMessageData.Message = "Export cancelled, insufficent disk space (less than 1GB Free). Please select another export location.";
                        _currentTask.TimeLapseMessageData.IsClosable = true;
                        _currentTask.TimeLapseMessageData.ButtonText = "";
                        SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData);
                    }
                    else
                    {
                        // Start
                        _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Started;
                        SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Job is running

                        // CreateTimeLapse picks the branch: snapshots go into a new GUID-named
                        // folder under FolderPath and are then made into a video, or named images
                        // go straight into FolderPath.
                        if (_currentTask.CreateTimeLapse)
                        {
                            EnvironmentManager.Instance.Log(false, "SyvaNex", "SaveImagesWithTimeLapse - Collect Snapshots");
                            // Counts saved images and also numbers the files, so the first row
                            // becomes img0000.jpg.
                            int progressValue = 0;

                            //create folder for snapshots
                            string newFolder = Guid.NewGuid().ToString();
                            try
                            {
                                // A fresh GUID per job keeps each job's snapshots in a separate
                                // subfolder of FolderPath.
                                Util.CheckandCreateFolder(_currentTask.FolderPath, newFolder);
                            }
                            catch (Exception ex)
                            {
                                // For example a folder the user may not write to. The cancel
                                // block on the first row then ends the export.
                                _stop = true;
                                EnvironmentManager.Instance.Log(false, "SyvaNex", "Error creating snapshot folder: " + ex.Message);
                            }
                            // The path is built even when creation failed, so the cancel block can
                            // still try to delete it.
                            string savePath = _currentTask.FolderPath + "\\" + newFolder;

                            // One JPEG source per job, with Compression set before Init; it is
                            // opened before the row loop and closed after it.
                            VideoOS.Platform.Data.JPEGVideoSource jpegVideoSource = new VideoOS.Platform.Data.JPEGVideoSource(_currentTask.Item);
                            jpegVideoSource.Compression = 100;
                            jpegVideoSource.Init();

                            // Rows are processed in table order, and that order becomes the
                            // numbering and so the frame order of the video.
                            foreach (DataRow dr in _currentTask.DTExport.Rows)
                            {
                                // Checked before each row, so a cancel from the button, a low-disk
                                // stop or an error on the previous row all end here: the temp
                                // folder is deleted and a closable Failure is sent.
                                if (_stop)
                                {
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Snapshots Collection Cancelled");

                                    //delete the temp folder
                                    Util.DeleteDirectory(savePath);
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Snapshots Deleted");

                                    //cancel process message
                                    _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Failure;
                                    _currentTask.TimeLapseMessageData.Message = "Export cancelled";
                                    _currentTask.TimeLapseMessageData.IsClosable = true;
                                    _currentTask.TimeLapseMessageData.ButtonText = "";
                                    SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Task Completed
                                    break;
                                }

                                try
                                {
                                    // ExportDT is turned into text and parsed back with
                                    // Convert.ToDateTime, which uses the current culture; the
                                    // source then returns the recorded frame nearest that time.
                                    DateTime dtStart = Convert.ToDateTime(dr["ExportDT"].ToString());
                                    // The as cast gives null for any other data type; the save
                                    // methods then throw on the null, and the catch below stops
                                    // the job.
                                    JPEGData jpegData = jpegVideoSource.GetNearest(dtStart) as JPEGData;
                                    string baseFileName = "img";
                                    // D4 pads the counter to four digits, e.g. 7 gives
                                    // img0007.jpg, the pattern CreateTimeLapseVideo passes on; a
                                    // count of 10000 or more prints all its digits.
                                    string jpgFileName = string.Format("{0}{1:D4}.jpg", baseFileName, progressValue);
                                    // Trial jobs get the watermarked copy; both save paths throw
                                    // on failure into the catch below.
                                    if (!_currentTask.IsTrial)
                                    {
                                        SaveImage(jpegData, savePath, jpgFileName);
                                    }
                                    else
                                    {
                                        SaveTrialImage(jpegData, savePath, jpgFileName, _fontSize, _x, _y);
                                        _x += 10;
                                        _y +=5;
                                    }

                                    jpegData = null;

                                    ////progress bar update
                                    progressValue += 1;
                                    // Percent of rows done, as a decimal. For example, 3 of 8 rows
                                    // gives 37.5, and Math.Round on a decimal rounds halves to
                                    // even, so 38 is logged and 0.38 is sent as TaskProgress.
                                    // Rows.Count cannot be zero inside this loop.
                                    decimal processDone = ((Convert.ToDecimal(progressValue) / Convert.ToDecimal(_currentTask.DTExport.Rows.Count)) * 100);                                    
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "SaveImagesWithTimeLapse Progress % = " + Convert.ToInt32(Math.Round(processDone)));

                                    //Check drive size
                                    isDriveSizeOK = Util.DiskSpaceOK(drive[0]);
                                    // There is no break here: the next row enters the cancel
                                    // block, which deletes the temp folder and sends "Export
                                    // cancelled"; a stop on the last row is handled after the
                                    // loop.
                                    if (!isDriveSizeOK)
                                    {
                                        _stop = true;
                                        EnvironmentManager.Instance.Log(false, "SyvaNex", "isDriveSizeOK: False, Stoping process");
                                        _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Failure;
                                        _currentTask.TimeLapseMessageData.Message = "Export cancelled, insufficent disk space (less than 1GB Free). Please select another export location.";
                                        _currentTask.TimeLapseMessageData.IsClosable = true;
                                        _currentTask.TimeLapseMessageData.ButtonText = "";
                                        SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData);
                                    }
                                    else
                                    {
                                        // TaskProgress is sent as a fraction from 0 to 1, so the
                                        // rounded percent is divided by 100.
                                        _currentTask.TimeLapseMessageData.TaskProgress = Convert.ToDouble(Math.Round(processDone)) / 100;
                                        SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Job is running
                                    }
                                }
                                catch (Exception ex)
                                {
                                    //exit process messages
                                    _stop = true;
                                    // The row that failed is not counted, and the next row enters
                                    // the cancel block; a failure on the last row is handled after
                                    // the loop.
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Error collecting images: " + ex.Source);
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Error collecting images: " + ex.Message);
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Error collecting images: " + ex.StackTrace);

                                    //cancel message
                                    _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Failure;
                                    _currentTask.TimeLapseMessageData.Message = "Export cancelled, Error Collecting Images.";
                                    _currentTask.TimeLapseMessageData.IsClosable = true;
                                    _currentTask.TimeLapseMessageData.ButtonText = "";
                                    SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Task Completed                                    
                                }
                            }
                            // Runs after every way out of the row loop, including the break in the
                            // cancel block.
                            jpegVideoSource.Close();

                            // _stop is still false here only when every row was saved, so all
                            // snapshots are in savePath.
                            if (!_stop)
                            {
                                // Create time lapse with snapshots
                                _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Started;
                                _currentTask.TimeLapseMessageData.Message = "Creating Time Lapse Video";
                                // Not closable while the video is built; both the success and the
                                // failure message below make it closable again.
                                _currentTask.TimeLapseMessageData.IsClosable = false;
                                _currentTask.TimeLapseMessageData.ButtonText = "";

                                SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Job is running

                                EnvironmentManager.Instance.Log(false, "SyvaNex", "SaveImagesWithTimeLapse - Snapshots Collected");
                                EnvironmentManager.Instance.Log(false, "SyvaNex", "SaveImagesWithTimeLapse - Start Time Lapse Section");

                                // The video is built on this thread, which waits for ffmpeg. An
                                // error in it or in keeping the snapshots fails the export and
                                // deletes the temp folder.
                                try
                                {
                                    // Trim removes spaces around the interval text, which has to
                                    // equal one of the fixed cases in CreateTimeLapseVideo to get
                                    // anything but the default rate.
                                    CreateTimeLapseVideo(_currentTask.TimeLapseInterval.Trim(), savePath, _currentTask.FolderPath, _currentTask.TimelapseFileName); //create timelapse

                                    //if keep snapshot is true, rename folder to date 
                                    //else delete timestamp folder
                                    if (_currentTask.KeepSnapshots)
                                    {
                                        // The temp folder is renamed to the video name without its
                                        // extension, e.g. "gate.mp4" gives "gate"; Replace removes
                                        // every ".mp4" in the name, not just the last one.
                                        Util.RenameFolder(savePath, _currentTask.TimelapseFileName.Replace(".mp4",string.Empty));
                                    }
                                    else
                                    {
                                        // Without KeepSnapshots the numbered images are removed
                                        // once the video has been made.
                                        Util.DeleteDirectory(savePath);
                                    }

                                    //add this completed export for button opener
                                    CompletedExport comExport = new CompletedExport();
                                    // Recorded before the Completed message goes out, so an Open
                                    // click can find the path. Nothing removes entries from this
                                    // list; Init replaces it.
                                    comExport.MessageId = _currentTask.TimeLapseMessageData.MessageId;
                                    comExport.VideoFile = _currentTask.FolderPath + @"\" + _currentTask.TimelapseFileName;
                                    _completedExports.Add(comExport);

                                    // HighPriority is set only on this success message.
                                    _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Completed;
                                    _currentTask.TimeLapseMessageData.Message = "Time Lapse video created: " + _currentTask.FolderPath + @"\" + _currentTask.TimelapseFileName;
                                    _currentTask.TimeLapseMessageData.IsClosable = true;
                                    // A click on the Open button reaches the receiver, which looks
                                    // this MessageId up in _completedExports.
                                    _currentTask.TimeLapseMessageData.ButtonText = "Open";
                                    _currentTask.TimeLapseMessageData.MessageType = SmartClientMessageDataType.HighPriority;
                                    SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Task Completed
                                }
                                catch (Exception ex)
                                {
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Error creating time lapse video: " + ex.Message);
                                    Util.DeleteDirectory(savePath);

                                    //cancel message
                                    _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Failure;
                                    _currentTask.TimeLapseMessageData.Message = "Export cancelled, Error Creating Time Lapse Video.";
                                    _currentTask.TimeLapseMessageData.IsClosable = true;
                                    _currentTask.TimeLapseMessageData.ButtonText = "";
                                    SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Task Completed
                                }
                            }
                            else
                            {
                                // A stop on the last row leaves no further pass to run the cancel
                                // block, so the temp folder is deleted here.
                                Util.DeleteDirectory(savePath);
                            }
                            // Resets the cancel flag so a cancel, low-disk or error stop affects
                            // only this task and the loop keeps polling until Close.
                            _stop = false;
                        }
                        else
                        {
                            // Images-only branch: each row is saved straight into FolderPath under
                            // the name in its FileName column, with no temp folder.
                            EnvironmentManager.Instance.Log(false, "SyvaNex", "SaveImagesOnly - Started");
                         
                            int progressValue = 0;

                            VideoOS.Platform.Data.JPEGVideoSource jpegVideoSource = new VideoOS.Platform.Data.JPEGVideoSource(_currentTask.Item);
                            jpegVideoSource.Compression = 100;
                            jpegVideoSource.Init();

                            // Full paths of the images written so far, in save order, so a cancel
                            // can delete exactly those files.
                            string[] imgs = new string[_currentTask.DTExport.Rows.Count];

                            EnvironmentManager.Instance.Log(false, "SyvaNex", "SaveImagesOnly dtExport rows = " + _currentTask.DTExport.Rows.Count);

                            foreach (DataRow dr in _currentTask.DTExport.Rows)
                            {
                                // Only paths recorded before this row are deleted, e.g. after
                                // three saves imgs[0] to imgs[2].
                                if (_stop)
                                {
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Snapshots Collection Cancelled");

                                    //delete images in the destination
                                    for (int i = 0; i < progressValue; i++)
                                    {
                                        File.Delete(imgs[i]);
                                    }
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Snapshots Deleted");

                                    //cancel process message
                                    _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Failure;
                                    _currentTask.TimeLapseMessageData.Message = "Export cancelled";
                                    _currentTask.TimeLapseMessageData.IsClosable = true;
                                    _currentTask.TimeLapseMessageData.ButtonText = "";
                                    SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Task Completed
                                    break;
                                }

                                try
                                {
                                    // Same culture-dependent parse and nearest-frame lookup as in
                                    // the time-lapse branch.
                                    DateTime dtStart = Convert.ToDateTime(dr["ExportDT"].ToString());
                                    JPEGData jpegData = jpegVideoSource.GetNearest(dtStart) as JPEGData;

                                    // Rows with the same FileName value write to the same path.
                                    string jpgFileName = dr["FileName"].ToString() + ".jpg";
                                    if (!_currentTask.IsTrial)
                                    {
                                        SaveImage(jpegData, _currentTask.FolderPath, jpgFileName);
                                    }
                                    else
                                    {
                                        SaveTrialImage(jpegData, _currentTask.FolderPath, jpgFileName, _fontSize, _x, _y);
                                        _x += 10;
                                        _y +=5;
                                    }

                                    // Recorded only after a successful save and before the counter
                                    // moves, so imgs[progressValue - 1] is the newest file.
                                    imgs[progressValue] = _currentTask.FolderPath + @"\" + jpgFileName;

                                    jpegData = null;

                                    ////progress bar update
                                    progressValue += 1;
                                    decimal processDone = ((Convert.ToDecimal(progressValue) / Convert.ToDecimal(_currentTask.DTExport.Rows.Count)) * 100);
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "SaveImagesOnly Progress % = " + Convert.ToInt32(Math.Round(processDone)));

                                    //Check drive size
                                    isDriveSizeOK = Util.DiskSpaceOK(drive[0]);
                                    // The break leaves the loop at once, so the cancel block does
                                    // not run and the images saved so far stay in FolderPath.
                                    if (!isDriveSizeOK)
                                    {
                                        _stop = true;
                                        EnvironmentManager.Instance.Log(false, "SyvaNex", "isDriveSizeOK: False, Stoping process");
                                        _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Failure;
                                        _currentTask.TimeLapseMessageData.Message = "Export cancelled, insufficent disk space (less than 1GB Free). Please select another export location.";
                                        _currentTask.TimeLapseMessageData.IsClosable = true;
                                        _currentTask.TimeLapseMessageData.ButtonText = "";
                                        SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData);
                                        break;
                                    }
                                    else
                                    {
                                        _currentTask.TimeLapseMessageData.TaskProgress = Convert.ToDouble(Math.Round(processDone)) / 100;
                                        SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Job is running
                                    }
                                }
                                catch (Exception ex)
                                {
                                    //exit process messages
                                    _stop = true;
                                    // No break here: the next row's cancel block deletes the saved
                                    // files, but after a failure on the last row nothing follows
                                    // and they stay.
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Error collecting images: " + ex.Source);
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Error collecting images: " + ex.Message);
                                    EnvironmentManager.Instance.Log(false, "SyvaNex", "Error collecting images: " + ex.StackTrace);

                                    //cancel message
                                    _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Failure;
                                    _currentTask.TimeLapseMessageData.Message = "Export cancelled, Error Collecting Images.";
                                    _currentTask.TimeLapseMessageData.IsClosable = true;
                                    _currentTask.TimeLapseMessageData.ButtonText = "";
                                    SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Task Completed
                                }
                            }
                            // Runs after any exit from the loop, including either break.
                            jpegVideoSource.Close();

                            // A table with no rows skips the loop entirely and is still reported
                            // as complete.
                            if (!_stop)
                            {
                                EnvironmentManager.Instance.Log(false, "SyvaNex", "SaveImagesOnly - Snapshots Collection Complete");

                                //complete message
                                _currentTask.TimeLapseMessageData.TaskState = SmartClientMessageDataTaskState.Completed;
                                // Reports the folder, not a file; this branch adds no Open button
                                // and nothing to _completedExports.
                                _currentTask.TimeLapseMessageData.Message = "Export complete to " + _currentTask.FolderPath + @"\";
                                _currentTask.TimeLapseMessageData.IsClosable = true;
                                _currentTask.TimeLapseMessageData.ButtonText = "";
                                SendSmartClientMessageCommand(_currentTask.TimeLapseMessageData.MessageId, _currentTask.TimeLapseMessageData); // Task Completed                               
                            }
                            // Same reset as in the time-lapse branch. Without it, one cancelled
                            // export would cancel every later one.
                            _stop = false;
                        }
                    }
                }

                // Wait some time
                Thread.Sleep(2000);
            }
            EnvironmentManager.Instance.Log(false, "SyvaNex", "Background Thread Now stopping...");
            // Cleared on exit; Close checks it before Join, so a Close after the worker has ended
            // skips the wait.
            _thread = null;
        }

        /// <summary>
        /// Forwards to the static side-panel control only when one is set; otherwise the status is
        /// dropped.
        /// </summary>
        private void ShowStatus(string text, int percent)
        {
            if (UserControl != null)
                UserControl.ShowStatus(text, percent);
        }

        /// <summary>
        /// Writes the JPEG bytes to savePath\fileName. Errors are logged and thrown on, so the
        /// caller stops the export.
        /// </summary>
        private static void SaveImage(JPEGData JpData, string savePath, string fileName)
        {
            try
            {
                // GetLength(0) is the array length; the bytes are copied into a fresh buffer of
                // that size before decoding.
                int len = JpData.Bytes.GetLength(0);
                Byte[] byteBuffer = new Byte[len];
                Array.Copy(JpData.Bytes, 0, byteBuffer, 0, len);
                // The stream is disposed after the image because GDI+ needs the source stream open
                // for the Image's whole life; Save without a format writes the image in its
                // decoded format, JPEG here.
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(byteBuffer, 0, byteBuffer.Length))
                using (Image i = Image.FromStream(stream))
                {
                    i.Save(savePath + "\\" + fileName);
                }
            }
            catch (Exception err)
            {
                EnvironmentManager.Instance.Log(true, "SyvaNex background thread Save Image", "Error: " + err.Message);
                // The bare throw keeps the original stack trace for the caller's catch, which logs
                // it and stops the job.
                throw;
            }
        }
        /// <summary>
        /// Like SaveImage, but draws three centred white lines of text over the middle of the
        /// image. Errors are logged and thrown on, like SaveImage.
        /// </summary>
        private void SaveTrialImage(JPEGData JpData, string savePath, string fileName, float fontSize, int x, int y)
        {
            try
            {
                int len = JpData.Bytes.GetLength(0);
                Byte[] byteBuffer = new Byte[len];
                Array.Copy(JpData.Bytes, 0, byteBuffer, 0, len);
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(byteBuffer, 0, byteBuffer.Length))
                using (Image i = Image.FromStream(stream))
                using (Graphics graphics = Graphics.FromImage(i))
                {
                    //calculate sizing of text
                    double divsion = 25;
                    // Pixel size before the 35 px added further down: 22 for images up to 1080
                    // high.
                    float fnSize = 22f;
                    if (i.Height > 1080)
                    {
                        // Integer division before the value becomes a double, e.g. a height of
                        // 2160 gives 50, so fnSize is 44.
                        divsion = i.Height / 43;
                        fnSize = (float)divsion - 6f;
                    }

                    //Watermarking
                    Font font = new Font("Arial", fontSize, FontStyle.Regular);
                    Color c = Color.White;
                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    //middle
                    x = i.Width / 2;
                    // The x and y arguments are overwritten here: the text is centred across the
                    // width, and the first line sits 20 px above the vertical middle.
                    y = i.Height / 2 - 20;
                    StringFormat stringFormat = new StringFormat();
                    stringFormat.Alignment = StringAlignment.Center;
                    stringFormat.LineAlignment = StringAlignment.Center;

                    //top form point
                    fnSize += 35;
                    // GraphicsUnit.Pixel makes fnSize a pixel height independent of DPI: 57 px for
                    // images up to 1080 high and 79 px at 2160.
                    Font font2 = new Font("Arial", fnSize, GraphicsUnit.Pixel);
                    graphics.DrawString("GALLENIA Time Lapse Plugin", font2, new SolidBrush(c), new Point(x, y), stringFormat);
                    // Each line moves down by the font size plus 10 px, e.g. at 2160 high the
                    // three lines are centred at 1060, 1149 and 1238.
                    y += (int)fnSize + 10;
                    graphics.DrawString("For License Information Please Contact", font2, new SolidBrush(c), new Point(x, y), stringFormat);
                    y += (int)fnSize + 10;
                    graphics.DrawString("info@vendor.example", font2, new SolidBrush(c), new Point(x, y), stringFormat);

                    MemoryStream ms = new MemoryStream();
                    // The text is drawn onto the decoded image itself, which is then saved under
                    // the same name an unmarked image would get.
                    i.Save(savePath + "\\" + fileName);
                }
            }
            catch (Exception err)
            {
                EnvironmentManager.Instance.Log(true, "SyvaNex background thread Save Trial Image", "Error: " + err.Message);
                throw;
            }
        }

        /// <summary>
        /// Turns the interval text into a frame rate and asks Util.CreateVideo to build the video
        /// from the numbered images in imagesPath.
        /// </summary>
        private void CreateTimeLapseVideo(string fpsText, string imagesPath, string videoOutputPath, string timelapseFileName)
        {
            // Any text not listed below keeps this default of 2, the same rate as "0.5".
            double fps = 2;
            // Each case is about the reciprocal of the text, cut short, e.g. "4" gives 0.25, "3"
            // gives 0.3 and "8" gives 0.12.
            switch (fpsText)
            {
                case "0.1":
                    fps = 10;
                    break;
                case "0.2":
                    fps = 5;
                    break;
                case "0.5":
                    fps = 2;
                    break;
                case "1":
                    fps = 1;
                    break;
                case "2":
                    fps = 0.5;
                    break;
                case "3":
                    fps = 0.3;
                    break;
                case "4":
                    fps = 0.25;
                    break;
                case "5":
                    fps = 0.2;
                    break;
                case "6":
                    fps = 0.16;
                    break;
                case "7":
                    fps = 0.14;
                    break;
                case "8":
                    fps = 0.12;
                    break;
                case "9":
                    fps = 0.11;
                    break;
                case "10":
                    fps = 0.10;
                    break;
            }

            // The input pattern img%04d.jpg matches the names written by the time-lapse branch,
            // img0000.jpg upwards; the output is the requested file name inside the job's folder.
            Util.CreateVideo(fps,
                            imagesPath + @"\img%04d.jpg",
                            videoOutputPath + @"\" + timelapseFileName);
        }
    }
}
