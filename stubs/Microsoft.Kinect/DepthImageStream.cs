// Stand-in for the Kinect SDK and its depth sensor, which these machines lack. It shows the
// sensor's depth stream at 640x480, the only format it offers.
namespace Microsoft.Kinect
{
    /// <summary>
    /// Formats a depth stream can be enabled with.
    /// </summary>
    public enum DepthImageFormat
    {
        Resolution640x480Fps30
    }

    /// <summary>
    /// The depth stream of a sensor; frames come only once it is enabled.
    /// </summary>
    public sealed class DepthImageStream
    {
        public int FrameWidth
        {
            get { return 640; }
        }

        public int FrameHeight
        {
            get { return 480; }
        }

        public int FramePixelDataLength
        {
            get { return this.FrameWidth * this.FrameHeight; }
        }

        internal bool IsEnabled { get; private set; }

        public void Enable(DepthImageFormat format)
        {
            this.IsEnabled = true;
        }
    }
}
