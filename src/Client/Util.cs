/*
 * Static helpers shared by the plugin for its data folder, license file, disk-space check, ffmpeg
 * list files, video encoding and snapshot cleanup. Video creation starts the bundled ffmpeg.exe as
 * a hidden child process, waits for it to exit, and turns a non-zero exit code into an exception
 * that carries ffmpeg's error output. The folder helpers either log and continue, rethrow, throw
 * argument errors or ignore failures, so callers must know which one they are calling.
 */
using System;
using System.IO;
using VideoOS.Platform;
using System.Windows;
using System.Xml;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Globalization;
using System.Drawing.Imaging;
using VideoOS.Platform.Messaging;
using SyvaNex.Background;

namespace SyvaNex.Client
{
    class Util
    {
        /// <summary>
        /// Fixed install location of ffmpeg; both video methods fail at process start if the
        /// executable is not at this path.
        /// </summary>
        private static string ffmpegFile = "C:\\Program Files\\Milestone\\XProtect Smart Client\\MIPPlugins\\SyvaNex\\ffmpeg\\bin\\ffmpeg.exe";
        /// <summary>
        /// Creates the plugin's two-level data folder under CommonApplicationData. Failures are
        /// logged, not thrown, so a later write to the folder is where an error would surface.
        /// </summary>
        internal static void CheckandCreateFolder()
        {
            try
            {
                //Create GALLENIA folder
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALLENIA"))
                {
                    string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GALLENIA");
                    Directory.CreateDirectory(dir);
                }

                //Create SyvaNex folder
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALLENIA\\SyvaNex"))
                {
                    string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GALLENIA\\SyvaNex");
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(true, "SyvaNex - CheckandCreateFolder", ex.Message);
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, this one lets failures reach the caller. The path is
        /// joined with a single backslash, so a path that already ends in one produces a doubled
        /// separator.
        /// </summary>
        internal static void CheckandCreateFolder(string path, string folderName)
        {
            try
            {
                //Create the folder
                if (!Directory.Exists(path + "\\" + folderName))
                {
                    string dir = path + "\\" + folderName;
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites the license XML file with the given key. When the key is null or empty and a
        /// file already exists, the stored key is read back and rewritten, so saving an empty box
        /// keeps the current license. If the file is missing or unreadable, an empty LicenseKey
        /// element is written. The folder must already exist.
        /// </summary>
        internal static void SaveLicense(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
            {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALLENIA\\SyvaNex\\License.xml"))
                {
                    try
                    {
                        //Read existing license file
                        XmlDocument doc = new XmlDocument();
                        doc.Load(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALLENIA\\SyvaNex\\License.xml");

                        //Access node
                        XmlNode node = doc.DocumentElement.SelectSingleNode("/Settings/LicenseKey");
                        licenseKey = node.InnerText;

                    }
                    catch (Exception ex)
                    {
                        EnvironmentManager.Instance.Log(true, "SyvaNex - SaveLicense", ex.Message);
                    }
                }
            }

            using (StreamWriter outputFile = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GALLENIA\\SyvaNex\\License.xml"))
            {
                outputFile.WriteLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                outputFile.WriteLine(@"<Settings>");
                outputFile.WriteLine(@"<LicenseKey>" + licenseKey + "</LicenseKey>");
                outputFile.WriteLine(@"</Settings>");
            }
        }

        /// <summary>
        /// To check if the drive space left more than 1GB for the export process
        /// </summary>
        /// <param name="diskDrive">The disk drive of the path</param>
        /// <returns></returns>
        internal static bool DiskSpaceOK(string diskDrive)
        {
            // Expects a drive designator without a trailing backslash, such as "D:", because it is
            // compared with DriveInfo.Name plus a backslash, such as "D:\".
            EnvironmentManager.Instance.Log(false, nameof(SyvaNex), "Check driveFreeSpace for " + diskDrive);
            bool diskSpaceOK = false;
            long driveFreeSpace = 0;
            try
            {
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady)
                    {
                        if (drive.Name == diskDrive + @"\")
                        {
                            driveFreeSpace = drive.TotalFreeSpace;
                            EnvironmentManager.Instance.Log(false, nameof(SyvaNex), "driveFreeSpace = " + driveFreeSpace.ToString());
                            // The threshold is 1 GiB, 1,073,741,824 bytes, which still fits in an
                            // int constant. A drive with exactly that much free space fails the
                            // check.
                            if (driveFreeSpace > 1 * 1024 * 1024 * 1024)
                            {
                                diskSpaceOK = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(false, nameof(SyvaNex), "Check driveFreeSpace failed " + ex.Message);
            }
            // Returns false if no ready drive matches, if the space is at or below the threshold,
            // or if enumeration throws.
            return diskSpaceOK;
        }

        /// <summary>
        /// Appends one entry to an ffmpeg concat-style list file, creating the file on first use.
        /// </summary>
        internal static void WritetoFileList(string file, string imageName)
        {
            StreamWriter SW;

            //To create file if file not exist or otherwise open the file with AppendText        
            if (!File.Exists(file))
            {
                SW = new StreamWriter(file);
            }
            else
            {
                SW = File.AppendText(file);
            }

            try
            {
                // Backslashes are doubled in the quoted entry; for example, C:\snap\a.jpg is
                // written as file 'C:\\snap\\a.jpg'.
                imageName = imageName.Replace(@"\", @"\\");

                //Write the text
                SW.WriteLine("file '" + imageName +"'");
            }
            catch { }
            finally
            {
                //Close the file
                SW.Close();
            }
        }

        /// <summary>
        /// Encodes a numbered image sequence to AV1 with libsvtav1 at CRF 18. Blocks until ffmpeg
        /// exits and throws if the exit code is non-zero.
        /// </summary>
        internal static void CreateVideo(double FPS, string imgInput, string outputVideo)
        {
            //To create the video using this command
            string ARGS = $@" -loglevel error -framerate {FPS.ToString(CultureInfo.InvariantCulture)} -i ""{imgInput}"" -c:v libsvtav1 -crf 18 ""{outputVideo}"" -y";

            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = ffmpegFile,
                    Arguments = ARGS,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            try
            {
                process.Start();
                // The error pipe is read alongside standard output, so ffmpeg never blocks on a full pipe.
                System.Threading.Tasks.Task<string> errorTask = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                // Blocks until stderr is fully read, which happens when ffmpeg closes it on exit.
                string error = errorTask.Result;

                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    // The exception text is ffmpeg's stderr, which may be empty if ffmpeg failed
                    // without printing anything.
                    throw new Exception("FFmpeg error: " + error);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                process.Dispose();
            }
        }

        //Convert the images to video with miniaturization effect
        internal static void CreateVideoWithMiniaturization(double FPS, string imgInput, string outputVideo)
        {
            //To create the video using this command
            string filter = @"split[blurred][original];
                                    [blurred]boxblur=20:20[blurred_output];
                                    [blurred_output][original]blend=all_mode='overlay':all_opacity=0.7[miniature];
                                    [miniature]colorbalance=rm=.2:gm=.1:bm=-.1";
            // Splits each frame, box-blurs one copy with radius 20, overlays it on the original at
            // 0.7 opacity, and shifts the colour balance. The result is encoded with libx264 in
            // yuv420p pixel format. Output, overwrite and error handling are the same as in
            // CreateVideo.
            string ARGS = $@" -loglevel error -framerate {FPS.ToString(CultureInfo.InvariantCulture)} -i ""{imgInput}"" -vf ""{filter}"" -c:v libx264 -pix_fmt yuv420p ""{outputVideo}"" -y";

            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = ffmpegFile,
                    Arguments = ARGS,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            try
            {
                process.Start();
                // The error pipe is read alongside standard output, so ffmpeg never blocks on a full pipe.
                System.Threading.Tasks.Task<string> errorTask = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                string error = errorTask.Result;

                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new Exception("FFmpeg error: " + error);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                process.Dispose();
            }
        }

        /// <summary>
        /// Deletes only .jpg files directly in dirPath, not in subfolders. The try wraps the whole
        /// loop, so one failed delete silently stops the remaining deletions.
        /// </summary>
        internal static void FileCleanUp(string dirPath)
        {
            try
            {
                //Delete all snapshot jpg files
                string[] jpgFiles = Directory.GetFiles(dirPath, "*.jpg");

                // Delete each JPG file
                foreach (string jpgFile in jpgFiles)
                {
                    if (File.Exists(jpgFile))
                    {
                        File.Delete(jpgFile);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // Method to rename a directory
        internal static void RenameFolder(string currentPath, string newName)
        {
            // Validation runs before any file-system change, so invalid arguments leave the folder
            // untouched.
            if (string.IsNullOrWhiteSpace(currentPath))
                throw new ArgumentException("Current path cannot be null or empty.", nameof(currentPath));

            if (string.IsNullOrWhiteSpace(newName))
                throw new ArgumentException("New name cannot be null or empty.", nameof(newName));

            // Check if the current directory exists
            if (!Directory.Exists(currentPath))
                throw new DirectoryNotFoundException($"The directory '{currentPath}' does not exist.");

            // Get the parent directory of the current path
            var parentDirectory = Path.GetDirectoryName(currentPath);
            // Path.GetDirectoryName returns null for a root such as C:\, so a drive root cannot be
            // renamed.
            if (parentDirectory == null)
                throw new InvalidOperationException("The folder does not have a parent directory.");

            // Construct the new full path
            var newPath = Path.Combine(parentDirectory, newName);

            // Check if a folder with the new name already exists
            if (Directory.Exists(newPath))
                throw new IOException($"A folder with the name '{newName}' already exists in '{parentDirectory}'.");

            // Rename the folder
            Directory.Move(currentPath, newPath);
        }
        /// <summary>
        /// Recursively deletes the folder and its contents. Every exception is swallowed, so the
        /// caller gets no sign that the folder or some of its files remain.
        /// </summary>
        internal static void DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Ignore insufficient permissions
            }
            catch (IOException)
            {
                // Ignore IO issues (e.g., directory in use)
            }
            catch (Exception)
            {
                // Ignore other unexpected exceptions
            }
        }
    }
}
