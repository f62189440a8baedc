// Stand-in for the Kinect SDK and its depth sensor, which these machines lack. It shows one depth
// frame, its pixels in millimetres and the sensor's default range of 800 to 4000 mm.
namespace Microsoft.Kinect
{
    using System;

    /// <summary>
    /// The depth of one pixel.
    /// </summary>
    public struct DepthImagePixel
    {
        /// <summary>
        /// Distance from the sensor in millimetres.
        /// </summary>
        public short Depth { get; internal set; }
    }

    /// <summary>
    /// One depth frame from the sensor.
    /// </summary>
    public sealed class DepthImageFrame : IDisposable
    {
        private DepthImagePixel[] pixels;

        internal DepthImageFrame(DepthImagePixel[] pixels, int width, int height)
        {
            this.pixels = pixels;
            this.Width = width;
            this.Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public int MinDepth
        {
            get { return 800; }
        }

        public int MaxDepth
        {
            get { return 4000; }
        }

        public void CopyDepthImagePixelDataTo(DepthImagePixel[] pixelData)
        {
            Array.Copy(this.pixels, pixelData, this.pixels.Length);
        }

        public void Dispose()
        {
            this.pixels = null;
        }
    }

    /// <summary>
    /// Data of the sensor's DepthFrameReady event.
    /// </summary>
    public sealed class DepthImageFrameReadyEventArgs : EventArgs
    {
        private readonly DepthImageFrame frame;

        internal DepthImageFrameReadyEventArgs(DepthImageFrame frame)
        {
            this.frame = frame;
        }

        public DepthImageFrame OpenDepthImageFrame()
        {
            return this.frame;
        }
    }
}
