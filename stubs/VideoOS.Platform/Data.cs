// Stand-in for the Smart Client's SDK: the recording server's video as JPEG frames, and a time span.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace VideoOS.Platform.Data
{
    public abstract class VideoSource
    {
        public virtual void Init()
        {
        }

        public abstract object GetNearest(DateTime dateTime);

        public virtual void Close()
        {
        }
    }

    public class JPEGVideoSource : VideoSource
    {
        private const int FrameWidth = 640;
        private const int FrameHeight = 360;

        // No recording server here, so the camera is not asked for anything.
        public JPEGVideoSource(Item item)
        {
        }

        public int Compression { get; set; }

        // Each frame is a plain grey 640x360 picture.
        public override object GetNearest(DateTime dateTime)
        {
            using (var bitmap = new Bitmap(FrameWidth, FrameHeight))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.Gray);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return new JPEGData { Bytes = stream.ToArray(), Width = FrameWidth, Height = FrameHeight };
            }
        }
    }

    public class JPEGData
    {
        public byte[] Bytes { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}

namespace VideoOS.Platform.Util
{
    public class TimeInterval
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan Duration => EndTime - StartTime;
    }
}
