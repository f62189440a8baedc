// Stand-in for the Kinect SDK and its depth sensor, which these machines lack. It shows one
// connected sensor whose depth stream sees a flat wall 2000 mm away and, from the second frame
// on, a 100x100 square at 1500 mm that moves 4 pixels to the right each frame.
namespace Microsoft.Kinect
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Connection states of a sensor.
    /// </summary>
    public enum KinectStatus
    {
        Connected
    }

    /// <summary>
    /// A depth sensor that makes a frame about every 33 ms once started.
    /// </summary>
    public sealed class KinectSensor
    {
        private const short WallDepth = 2000;
        private const short SquareDepth = 1500;
        private const int SquareSize = 100;
        private const int SquareTop = 190;
        private const int SquareStep = 4;

        private readonly object gate = new object();
        private Timer timer;
        private SynchronizationContext context;
        private int frameNumber;

        private KinectSensor()
        {
        }

        /// <summary>
        /// The sensors attached to this machine: one connected stand-in.
        /// </summary>
        public static IReadOnlyList<KinectSensor> KinectSensors { get; } = new[] { new KinectSensor() };

        public KinectStatus Status { get; } = KinectStatus.Connected;

        public DepthImageStream DepthStream { get; } = new DepthImageStream();

        public event EventHandler<DepthImageFrameReadyEventArgs> DepthFrameReady;

        /// <summary>
        /// Starts the frames; they are raised through the SynchronizationContext current here.
        /// </summary>
        public void Start()
        {
            lock (this.gate)
            {
                this.context = SynchronizationContext.Current ?? new SynchronizationContext();
                this.frameNumber = 0;
                this.timer = new Timer(state => this.context.Post(this.RaiseFrame, null), null, 33, 33);
            }
        }

        /// <summary>
        /// Ends the frames; none is raised after this returns.
        /// </summary>
        public void Stop()
        {
            lock (this.gate)
            {
                if (this.timer != null)
                {
                    this.timer.Dispose();
                    this.timer = null;
                }
            }
        }

        private void RaiseFrame(object state)
        {
            lock (this.gate)
            {
                if (this.timer == null || !this.DepthStream.IsEnabled)
                {
                    return;
                }

                int width = this.DepthStream.FrameWidth;
                int height = this.DepthStream.FrameHeight;
                var pixels = new DepthImagePixel[width * height];
                int left = (this.frameNumber - 1) * SquareStep % width;
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        bool inSquare = this.frameNumber > 0 && y >= SquareTop && y < SquareTop + SquareSize && (x - left + width) % width < SquareSize;
                        pixels[x + (y * width)].Depth = inSquare ? SquareDepth : WallDepth;
                    }
                }

                this.frameNumber++;
                var handler = this.DepthFrameReady;
                if (handler != null)
                {
                    handler(this, new DepthImageFrameReadyEventArgs(new DepthImageFrame(pixels, width, height)));
                }
            }
        }
    }
}
