using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;

namespace MelveTra._00
{
    internal class DownloadFile
    {
        private readonly string _url;
        private readonly string _localfile;

        private long _dwsize;
        private long _ttlsize;

        private readonly WebClient _client;
        private int _prgpercentage;

        private bool _completed;
        private bool _cancelled;

        public long DownloadedSize { get { return _dwsize; } }
        public long TotalSize { get { return _ttlsize; } }
        public int ProgressPercentage { get { return _prgpercentage; } }

        public bool isCompleted { get { return _completed; } }
        public bool isCancelled { get { return _cancelled; } }



        /// <summary>
        /// Wraps a BackgroundWorker in a Task: a cancelled worker ends the task like a result (the
        /// callers read isCancelled after it), an error faults it, and the handler is removed
        /// again if the start throws.
        /// </summary>
        public static Task<object> RunWorkerTaskAsync(BackgroundWorker backgroundWorker)
        {
            var tcs = new TaskCompletionSource<object>();

            RunWorkerCompletedEventHandler handler = (sender, args) =>
            {
                if (args.Cancelled)
                {
                    tcs.TrySetResult(null);
                }
                else if (args.Error != null)
                {
                    tcs.TrySetException(args.Error);
                }
                else
                {
                    tcs.TrySetResult(args.Result);
                }
            };
            backgroundWorker.RunWorkerCompleted += handler;

            try
            {
                backgroundWorker.RunWorkerAsync();
            }
            catch
            {
                backgroundWorker.RunWorkerCompleted -= handler;
                throw;
            }

            return tcs.Task;
        }

        public DownloadFile(string url, string localfile)
        {
            _url = url;
            _localfile = localfile;
            _completed = false;
            _cancelled = false;
            _client = new WebClient();
            _client.DownloadProgressChanged += client_DownloadProgressChanged;
            _client.DownloadFileCompleted += client_DownloadFileCompleted;
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Cancel is called on every progress event while the list is cancelled, which can
            // happen more than once.
            if (Singleton.ListCanceled)
            {
                Cancel();
            }

            _dwsize = e.BytesReceived;
            _ttlsize = e.TotalBytesToReceive;
            _prgpercentage = e.ProgressPercentage;
        }

        /// <summary>
        /// Fires on success, cancellation and error alike; isCompleted goes true in all three, and
        /// an error counts as cancelled, so check isCancelled as well.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
                _cancelled = true;
            _completed = true;
            // The client is disposed here, so each DownloadFile can run Save only once.
            _client.Dispose();
        }

        public void Save()
        {
            // Returns at once; progress and completion arrive later through the events.
            _client.DownloadFileAsync(new Uri(_url), _localfile);
        }

        public void Cancel()
        {
            _cancelled = true;
            _client.CancelAsync();
        }
    }
}
