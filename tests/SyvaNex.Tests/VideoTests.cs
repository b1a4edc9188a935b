/*
 * Runs Util's ffmpeg-based video makers against a real ffmpeg on numbered frames in a fresh temp
 * folder. The private static ffmpegFile field is swapped by reflection for each test and restored
 * in Dispose, so the tests depend on that field's name and on ffmpeg being found by name on this
 * machine.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using SyvaNex.Client;
using Xunit;

namespace SyvaNex.Tests
{
    // Util's ffmpeg path is the Windows install folder; here it is pointed at this machine's ffmpeg.
    public class VideoTests : IDisposable
    {
        /// <summary>
        /// GetField gives null if the field is renamed or stops being static, and each test then
        /// fails while the instance is built.
        /// </summary>
        private static readonly FieldInfo FfmpegFile = typeof(Util).GetField("ffmpegFile", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "SyvaNexVideo" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A field initializer runs before the constructor body, so this holds the path from before
        /// the swap.
        /// </summary>
        private readonly object _windowsFfmpeg = FfmpegFile.GetValue(null);

        public VideoTests()
        {
            Directory.CreateDirectory(_folder);
            FfmpegFile.SetValue(null, "ffmpeg");
        }

        public void Dispose()
        {
            FfmpegFile.SetValue(null, _windowsFfmpeg);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Numbered_frames_become_a_video()
        {
            for (int frame = 0; frame < 3; frame++)
            {
                using (var bitmap = new Bitmap(160, 120))
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // The red part steps 0, 100, 200, inside the 0 to 255 range FromArgb accepts,
                    // so every frame differs.
                    graphics.Clear(Color.FromArgb(frame * 100, 80, 40));
                    // D4 gives img0000.jpg to img0002.jpg, matching the img%04d.jpg pattern that
                    // ffmpeg reads as a numbered sequence.
                    bitmap.Save(Path.Combine(_folder, string.Format("img{0:D4}.jpg", frame)), ImageFormat.Jpeg);
                }
            }
            string video = Path.Combine(_folder, "Cam (4iph - 0.5int).mp4");

            Util.CreateVideo(2, Path.Combine(_folder, "img%04d.jpg"), video);

            // FileInfo.Length throws when the file is missing, so this fails both when no video is
            // written and when it is empty.
            Assert.True(new FileInfo(video).Length > 0);
        }

        [Fact]
        public void Without_frames_ffmpeg_fails_with_its_error()
        {
            // Assert.Throws requires exactly Exception, not a subclass, so Util has to throw the
            // base type.
            var error = Assert.Throws<Exception>(() =>
                Util.CreateVideo(2, Path.Combine(_folder, "img%04d.jpg"), Path.Combine(_folder, "empty.mp4")));

            Assert.StartsWith("FFmpeg error", error.Message);
        }

        // A thousand frames that are not JPEGs make ffmpeg write more error text than a pipe holds.
        [Fact]
        public void Many_bad_frames_end_in_ffmpegs_error_for_both_videos()
        {
            // Text files under .jpg names: ffmpeg rejects each one and writes an error for each
            // frame.
            for (int frame = 0; frame < 1000; frame++)
                File.WriteAllText(Path.Combine(_folder, string.Format("img{0:D4}.jpg", frame)), "not a frame");
            string frames = Path.Combine(_folder, "img%04d.jpg");

            // Both makers take the same three arguments, so one loop puts the same bad input
            // through each.
            foreach (Action<double, string, string> createVideo in new Action<double, string, string>[] { Util.CreateVideo, Util.CreateVideoWithMiniaturization })
            {
                // Run on the thread pool so a hang can be timed out instead of blocking the test
                // run.
                var run = Task.Run(() => createVideo(2, frames, Path.Combine(_folder, "bad.mp4")));

                // Task implements IAsyncResult; its wait handle allows a bounded 60-second wait,
                // after which the test reports the hang.
                Assert.True(((IAsyncResult)run).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)), "ffmpeg hung");
                // A faulted Task wraps the thrown exception in an AggregateException, hence
                // InnerException; if the run succeeded, Exception is null and this line throws.
                Assert.StartsWith("FFmpeg error", run.Exception.InnerException.Message);
            }
        }
    }
}
