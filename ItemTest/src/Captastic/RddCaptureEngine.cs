/*
 * Streams bytes from an HTTP URL using the stored credentials and hands each chunk to subscribers
 * of OnDataCapture. SetStreamUrl must be called before TryToConnect or Start, since both build
 * their request from streamUrl. TryToConnect only checks that a response can be obtained, while
 * Start keeps reading until the stream ends or Stop sets the shared shutdown flag. IsRunning
 * raises PropertyChanged so bound controls can follow the capture state.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security;

namespace Captastic
{
    public class RddCaptureEngine : INotifyPropertyChanged
    {
        /// <summary>
        /// Each read takes at most this many bytes, and every capture's buffer has exactly this
        /// length.
        /// </summary>
        private const int BUFFER_SIZE = 1024;

        public delegate void DataCaptureEventHandler(object sender, BinaryDataCapture capture);

        public delegate void DataCaptureEndedEventHandler(object sender);

        private bool isRunning;

        public bool IsRunning
        {
            get { return isRunning; }
            // PropertyChanged is raised on every set, even when the value does not change.
            set
            {
                isRunning = value;
                NotifyPropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// The public OnDataCapture event adds and removes handlers on this private field, and
        /// Start invokes it.
        /// </summary>
        private event DataCaptureEventHandler _OnDataCapture;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With the default empty name, listeners treat the event as a change to every property,
        /// but this class always passes "IsRunning".
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Why the last Start ended early; empty when its stream ended or Stop was called.
        /// </summary>
        public string ErrorMessage { get; private set; } = String.Empty;

        /// <summary>
        /// Only the credentials are stored here, so no request can be made until SetStreamUrl
        /// supplies the URL.
        /// </summary>
        public RddCaptureEngine(string hostname, string username, string password)
        {
            this.hostname = hostname;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Start checks shutdown only between reads, so a Read that is blocked finishes first.
        /// IsRunning turns false right away, even if Start has not returned yet.
        /// </summary>
        public void Stop()
        {
            this.shutdown = true;
            this.IsRunning = false;
        }

        private string streamUrl;
        private string hostname;
        private string username;
        private string password;
        private bool shutdown;

        public void SetStreamUrl(string url)
        {
            this.streamUrl = url;
        }

        /// <summary>
        /// Makes up to two attempts. If both attempts throw, for example UriFormatException, the
        /// method returns false with the second attempt's message. A success runs the break and
        /// returns true. Exceptions of any type not caught here, such as WebException, pass on to
        /// the caller.
        /// </summary>
        public bool TryToConnect(out string errorMessage)
        {
            bool bRetVal = true;
            errorMessage = String.Empty;

            for (int nRetry = 2; nRetry > 0; nRetry--)
            {
                try
                {
                    // These are reset on each attempt, so a success on the second attempt clears
                    // the first attempt's error.
                    bRetVal = true;
                    errorMessage = String.Empty;

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(streamUrl);

                    request.PreAuthenticate = true;
                    // A null Proxy makes the request go straight to the host.
                    request.Proxy = null;
                    NetworkCredential cred = new NetworkCredential(username, password);
                    request.Credentials = cred;

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream stream = response.GetResponseStream();
                    // The stream is closed at once. Getting a response at all counts as a
                    // successful connection.
                    stream.Close();
                }
                catch (ArgumentNullException ex)
                {
                    bRetVal = false;
                    errorMessage = ex.Message;
                    continue;
                }
                catch (System.InvalidOperationException ex)
                {
                    bRetVal = false;
                    errorMessage = ex.Message;
                    continue;
                }
                catch (System.NotSupportedException ex)
                {
                    bRetVal = false;
                    errorMessage = ex.Message;
                    continue;
                }
                catch (System.Security.SecurityException ex)
                {
                    bRetVal = false;
                    errorMessage = ex.Message;
                    continue;
                }
                catch (System.UriFormatException ex)
                {
                    bRetVal = false;
                    errorMessage = ex.Message;
                    continue;
                }
                break;
            }
            return bRetVal;
        }

        public void Start()
        {
            // Start blocks until the stream ends or Stop is seen, so Stop must come from another
            // thread or from a subscriber's handler. IsRunning is set before connecting so bound
            // controls show the connection attempt, and goes false again when Start returns.
            this.shutdown = false;
            this.ErrorMessage = String.Empty;
            this.IsRunning = true;

            int bytesRead;
            byte[] readBuffer = new byte[BUFFER_SIZE];

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(streamUrl);

                request.PreAuthenticate = true;
                request.Proxy = null;
                NetworkCredential cred = new NetworkCredential(username, password);
                request.Credentials = cred;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                using (Stream stream = response.GetResponseStream())
                {
                    do
                    {
                        bytesRead = stream.Read(readBuffer, 0, BUFFER_SIZE);
                        // A return of 0 means the stream has ended, and this also stops the
                        // do-while loop.
                        if (bytesRead > 0)
                        {
                            BinaryDataCapture capture = new BinaryDataCapture
                            {
                                size = bytesRead,
                                buffer = new byte[BUFFER_SIZE]
                            };
                            // The whole 1024-byte buffer is copied, but only the first size bytes
                            // are from this read. If Read returns 300, bytes 300 to 1023 are left
                            // over from earlier reads. Each capture gets its own array, so
                            // subscribers may keep it while readBuffer is reused.
                            readBuffer.CopyTo(capture.buffer, 0);
                            // If Stop was called while Read was blocked, the chunk that read
                            // returns is thrown away and not passed to subscribers.
                            if (this.shutdown == false)
                            {
                                this._OnDataCapture?.Invoke(this, capture);
                            }
                        }
                    } while (bytesRead > 0 && this.shutdown == false);
                }
            }
            catch (WebException we)
            {
                // This catch comes before the general one because WebException is more specific.
                // Each message is kept in ErrorMessage for the caller.
                Console.WriteLine("HTTP exception : {0}", we.Message);
                this.ErrorMessage = we.Message;
            }
            catch (Exception e)
            {
                Console.WriteLine("General exception : {0}", e.Message);
                this.ErrorMessage = e.Message;
            }
            this.IsRunning = false;
        }

        /// <summary>
        /// Handlers run on the thread that called Start, once for each non-empty read.
        /// </summary>
        public event DataCaptureEventHandler OnDataCapture
        {
            add
            {
                this._OnDataCapture += value;
            }
            remove
            {
                this._OnDataCapture -= value;
            }
        }
    }
}
