// Stand-in for the Smart Client's SDK: icon sources that the host shows for a plug-in.
using System;

namespace VideoOS.Platform.UI.Controls
{
    public abstract class VideoOSIconSourceBase
    {
    }

    public class VideoOSIconUriSource : VideoOSIconSourceBase
    {
        public Uri Uri { get; set; }
    }
}
