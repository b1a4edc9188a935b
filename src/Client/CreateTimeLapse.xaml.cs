/*
 * Turns a folder of numbered JPEG snapshots into a time-lapse video when the window loads, then
 * tidies up the snapshot folder and closes itself. The caller fills ExportResult before showing
 * the window. Window_Loaded runs CreateTimeLapseVideo on a worker thread, which maps the capture
 * interval to a frame rate and passes it to Util.CreateVideo. Back on the UI thread, it then
 * either renames the snapshot folder after the video or deletes it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VideoOS.Platform;
using SyvaNex.Background;

namespace SyvaNex.Client
{
    public partial class CreateTimeLapse : Window
    {
        /// <summary>
        /// The caller sets this before the window is shown; Window_Loaded and CreateTimeLapseVideo
        /// read it without a null check.
        /// </summary>
        internal ExportResult ExportResult;

        public CreateTimeLapse()
        {
            InitializeComponent();
        }

        // Execute when window loaded
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Create the timelapse vidoe
            await Task.Run(() =>
            {
                // Runs on a thread-pool thread so the window stays responsive while ffmpeg
                // encodes. If encoding throws, the await rethrows here and the folder handling and
                // Close below do not run.
                CreateTimeLapseVideo();
            });

            //Rename or delete the folder contains snapshot
            if (ExportResult.KeepSnapshots)
            {
                // Keeps the snapshots by renaming their folder after the video without its
                // extension, in the same parent directory; for example, Lobby.mp4 renames the
                // folder to Lobby. RenameFolder throws if that name is already taken.
                Util.RenameFolder(ExportResult.ImagesPath, ExportResult.TimelapseFileName.Replace(".mp4", string.Empty));
            }
            else
            {
                // DeleteDirectory swallows every failure, so the folder can remain without any
                // error being reported.
                Util.DeleteDirectory(ExportResult.ImagesPath);
            }

            //Close the window after timelapse is done
            this.Close();
        }

        private void CreateTimeLapseVideo()
        {
            // The switch turns the snapshot interval into a playback frame rate close to its
            // reciprocal: 0.5 gives 2, 4 gives 0.25 and 3 gives 0.3. Matching uses exact double
            // equality, so any interval not listed passes through unchanged as the frame rate.
            double FPS = Convert.ToDouble(ExportResult.TimeLapseInterval);

            //Caculate the FPS
            switch (FPS)
            {
                case 0.1:
                    FPS = 10;
                    break;
                case 0.2:
                    FPS = 5;
                    break;
                case 0.5:
                    FPS = 2;
                    break;
                case 1:
                    FPS = 1;
                    break;
                case 2:
                    FPS = 0.5;
                    break;
                case 3:
                    FPS = 0.3;
                    break;
                case 4:
                    FPS = 0.25;
                    break;
                case 5:
                    FPS = 0.2;
                    break;
                case 6:
                    FPS = 0.16;
                    break;
                case 7:
                    FPS = 0.14;
                    break;
                case 8:
                    FPS = 0.12;
                    break;
                case 9:
                    FPS = 0.11;
                    break;
                case 10:
                    FPS = 0.10;
                    break;
            }

            // Create the video
            Util.CreateVideo(FPS, ExportResult.ImagesPath + "\\img%04d.jpg", ExportResult.VideoOutputPath + "\\" + ExportResult.TimelapseFileName);
        }
    }
}
