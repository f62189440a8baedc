namespace Microsoft.Samples.Kinect.DepthBasics
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Microsoft.Kinect;
    using NAudio.Dsp; // Contains FFT class
    using NAudio.Wave; // For recording
    using System.Collections.Generic; // For list

    /// <summary>
    /// Interaction logic for MainWindow.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static int marginX = 160;
        /// <summary>
        /// Integer math: 160 * 10 / 16 = 100, so the crop keeps the 16:10 ratio of the horizontal
        /// margin.
        /// </summary>
        private static int marginY = marginX * 10 / 16;
        bool firstRun = true;
        float maxDev = 0;

        /// <summary>
        /// Active Kinect sensor.
        /// </summary>
        private KinectSensor sensor;

        /// <summary>
        /// Bitmap that will hold color information.
        /// </summary>
        private WriteableBitmap colorBitmap;

        /// <summary>
        /// Intermediate storage for the depth data received from the sensor.
        /// </summary>
        private DepthImagePixel[] depthPixels;
        private DepthImagePixel[] depthPixelsFirst;

        /// <summary>
        /// How many runs since the last edge detection
        /// </summary>
        private int runs = 0;

        /// <summary>
        /// Intermediate storage for the depth data converted to color.
        /// </summary>
        private byte[] colorPixels;

        /// <summary>
        /// Datastructure that contains the sound data in the form of NAudio complex numbers
        /// </summary>
        private Complex[] channelData;

        private float lastLevel = 0;

        /// <summary>
        /// Guards channelData, which the capture thread fills and the UI thread reads
        /// </summary>
        private readonly object channelLock = new object();

        /// <summary>
        /// Recording interface implemeting IWaveIn
        /// </summary>
        private IWaveIn waveIn;

        /// <summary>
        /// Create FFT. Calculate the number of bits necessary to represent the sample count
        /// </summary>
        private int binaryExponent;

        int Channels;
        int BitsPerSample;
        int BytesPerFrame;

        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// We need to find the audio input devices
        /// </summary>
        private void ListWasapiDevices()
        {
            var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            var devices = enumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.DeviceState.Active);

            foreach (var device in devices)
            {
                // Only lists capture endpoints on the console; the capture below does not use this
                // list.
                Console.WriteLine(device.ID + " " + device.DeviceFriendlyName + " " + device.FriendlyName);
            }
        }

        #region Audio_Functions 

        /// <summary>
        /// Handler for when the data from the audio input is available
        /// </summary>
        private void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (e.BytesRecorded > 0)
            {
                lock (channelLock)
                {
                    // Save all the data into the channeldata array
                    channelData = new Complex[e.BytesRecorded / BytesPerFrame];
                    for (int i = 0; i < e.BytesRecorded; i += BytesPerFrame)
                    {
                        float data;

                        switch (BitsPerSample)
                        {
                            case 32:
                                // Reads only the first channel of each frame; other channels are
                                // skipped by the BytesPerFrame step.
                                data = BitConverter.ToSingle(e.Buffer, i);
                                break;
                            default:
                                // Thrown from the capture callback for any format other than 32 bits
                                // per sample.
                                throw new ArgumentException("Unsupported BitsPerSample");
                        }

                        channelData[(i / BytesPerFrame)].X = data;
                        channelData[(i / BytesPerFrame)].Y = 0;
                    }
                    GetFFTResults();
                }
            }
        }

        /// <summary>
        /// Performs a Fourier Transform and gets the actual results ready for FFT. 
        /// </summary>
        public void GetFFTResults()
        {
            // This gets the 'binaryExponent' from total channeldata length which is used in the Fast Fourier Transform of the results
            // This now calculates the absolute values for the complex numbers given to it from the fft
            binaryExponent = (int)Math.Log(channelData.Length, 2);

            NAudio.Dsp.FastFourierTransform.FFT(true, binaryExponent, channelData);

            for (int i = 0; i < channelData.Length / 2; ++i)
            {
                // Only the lower half is converted because a real input gives a mirrored spectrum;
                // magnitudes are stored in X and Y keeps the imaginary part.
                channelData[i].X = (float)Math.Sqrt((channelData[i].X * channelData[i].X) + (channelData[i].Y * channelData[i].Y));
            }
        }

        #endregion // Audio_Functions 

        #region Kinect_Functions

        /// <summary>
        /// Execute startup tasks.
        /// </summary>
        /// <param name="sender">object sending the event.</param>
        /// <param name="e">event arguments.</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            ListWasapiDevices();
            waveIn = new NAudio.CoreAudioApi.WasapiCapture(NAudio.CoreAudioApi.WasapiCapture.GetDefaultCaptureDevice(), false, 33);
            Channels = waveIn.WaveFormat.Channels;
            BitsPerSample = waveIn.WaveFormat.BitsPerSample;
            // Must be set before StartRecording, because the DataAvailable handler divides by it.
            BytesPerFrame = Channels * (BitsPerSample / 8);

            Console.WriteLine(Channels + " ch " + BitsPerSample + " bit " + waveIn.WaveFormat.SampleRate + " Hz");
            waveIn.DataAvailable += new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
            // Recording starts before the sensor search, so audio buffers can arrive whether or
            // not a Kinect is found.
            waveIn.StartRecording();

            // Look through all sensors and start the first connected one.
            // This requires that a Kinect is connected at the time of app startup.
            // To make your app robust against plug/unplug, 
            // it is recommended to use KinectSensorChooser provided in Microsoft.Kinect.Toolkit
            foreach (var potentialSensor in KinectSensor.KinectSensors)
            {
                if (potentialSensor.Status == KinectStatus.Connected)
                {
                    this.sensor = potentialSensor;
                    break;
                }
            }

            if (null != this.sensor)
            {
                // Turn on the depth stream to receive depth frames
                this.sensor.DepthStream.Enable(DepthImageFormat.Resolution640x480Fps30);

                // Allocate space to put the depth pixels we'll receive
                this.depthPixels = new DepthImagePixel[this.sensor.DepthStream.FramePixelDataLength];

                this.depthPixelsFirst = new DepthImagePixel[this.sensor.DepthStream.FramePixelDataLength];

                // Allocate space to put the color pixels we'll create
                this.colorPixels = new byte[this.sensor.DepthStream.FramePixelDataLength * sizeof(int)];

                // This is the bitmap we'll display on-screen
                this.colorBitmap = new WriteableBitmap(this.sensor.DepthStream.FrameWidth - marginX * 2, this.sensor.DepthStream.FrameHeight - 2 * 40 - marginY * 2, 96.0, 96.0, PixelFormats.Bgra32, null);

                // Set the image we display to point to the bitmap where we'll put the image data
                this.Image.Source = this.colorBitmap;

                // Add an event handler to be called whenever there is new depth frame data
                this.sensor.DepthFrameReady += this.SensorDepthFrameReady;

                // Start the sensor!
                try
                {
                    this.sensor.Start();
                }
                catch (System.IO.IOException)
                {
                    // Some other application is streaming from the same Kinect sensor
                    this.sensor = null;
                }
            }
        }

        /// <summary>
        /// Runs when the Window is closed by the user
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Stop audio recording and release the capture device
            waveIn.StopRecording();
            waveIn.Dispose();
            
            if (null != this.sensor)
            {
                // Null when no connected sensor was found or Start failed.
                this.sensor.Stop();
            }
        }

        /// <summary>
        /// Handles the depth frame data arriving from the sensor.
        /// This is very overloaded, and it basically handles all the magic. 
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">event arguments</param>
        private void SensorDepthFrameReady(object sender, DepthImageFrameReadyEventArgs e)
        {
            using (DepthImageFrame depthFrame = e.OpenDepthImageFrame())
            {
                if (depthFrame != null)
                {
                    // Copy depth image pixels to the intermediate immutable image container
                    if (firstRun)
                    {
                        firstRun = false;
                        // The first frame becomes the fixed baseline for every later comparison;
                        // depthPixels still holds zeros then, so that frame renders all black.
                        depthFrame.CopyDepthImagePixelDataTo(this.depthPixelsFirst);
                    }
                    else
                    {
                        depthFrame.CopyDepthImagePixelDataTo(this.depthPixels);
                    }

                    // Get the min and max reliable depth for the current frame
                    int minDepth = depthFrame.MinDepth;
                    int maxDepth = depthFrame.MaxDepth;

                    // Write to color pixels
                    int colorPixelIndex = 0;

                    float currentBass = 0, delta = 0;

                    // Zero until the first audio buffer has gone through the FFT, which keeps
                    // channelData from being read while still null.
                    lock (channelLock)
                    {
                        if(binaryExponent > 0)
                        { 
                            // Compare the first beat of the current discrete fourier transformation with the previous. 
                            // This should measure the increase in power of the low frequency beats in discrete audio samples. 
                            currentBass = channelData[1].X;
                            delta = currentBass - lastLevel;
                            // Holds the largest rise in bass seen since start; it is never reset.
                            maxDev = Math.Max(maxDev, delta);
                            lastLevel = currentBass;
                        }
                    }

                    // Convert the depth to RGB and make an edge detection effect
                    for (int y = marginY + 40; y < depthFrame.Height - 40 - marginY; ++y)
                    {
                        // Walking x from right to left mirrors the image horizontally; columns
                        // 479..160 give 320 pixels, matching the bitmap width 640 - 320.
                        for (int x = depthFrame.Width - 1 - marginX; x >= marginX; --x)
                        {
                            //Get depth and set to 0 if outside range
                            int pixelIndex = x + (y * depthFrame.Width);
                            Int16 depth = depthPixels[pixelIndex].Depth;
                            const byte intensity = 1;
                            int p = (depth < minDepth || depth > maxDepth) ? 0 : depth;

                            //Edge detection, a bit dirty due to mixing frames, but works well
                            if (p > 0)
                                p = (depthPixelsFirst[pixelIndex].Depth - depth) > 10 ? intensity * 255 : 0;

                            // Write out blue byte
                            this.colorPixels[colorPixelIndex++] = 0;

                            // Write out green byte
                            this.colorPixels[colorPixelIndex++] = 0;

                            // Write out red byte                        
                            this.colorPixels[colorPixelIndex++] = 0;

                            // Write out alpha byte
                            this.colorPixels[colorPixelIndex++] = (byte)(255 - p);
                        }
                    }
                    // Write the pixel data to the image to display
                    this.colorBitmap.WritePixels(new Int32Rect(0, 0, this.colorBitmap.PixelWidth, this.colorBitmap.PixelHeight), this.colorPixels, this.colorBitmap.PixelWidth * sizeof(int), 0);
                }
            }
        }
        #endregion
    }
}
