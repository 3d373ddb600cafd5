// Stand-in for UnityEngine.WWW: a real HTTP request made with HttpClient (GET for a URL, POST when
// post data is given). A coroutine that yields it resumes when it is done.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();
        private volatile bool _done;
        private string _error, _text = "";
        private byte[] _bytes = new byte[0];

        public WWW(string url) : this(url, null) { }

        public WWW(string url, byte[] postData)
        {
            this.url = url;
            Task.Run(() => Send(url, postData));
        }

        public string url { get; private set; }

        public bool isDone { get { return _done; } }

        /// <summary>Null on success; otherwise the status ("404 Not Found") or the failure.</summary>
        public string error { get { return _done ? _error : null; } }

        public string text { get { return _done ? _text : ""; } }

        public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }

        private async Task Send(string url, byte[] postData)
        {
            try
            {
                HttpResponseMessage response;
                if (postData == null) response = await Client.GetAsync(url);
                else
                {
                    ByteArrayContent content = new ByteArrayContent(postData);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    response = await Client.PostAsync(url, content);
                }
                _bytes = await response.Content.ReadAsByteArrayAsync();
                _text = Encoding.UTF8.GetString(_bytes);
                if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                _error = e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message;
            }
            finally
            {
                _done = true;
            }
        }

        /// <summary>
        /// Does nothing here, so a request that is still running goes on to the end; Unity's
        /// Dispose aborts an unfinished download.
        /// </summary>
        public void Dispose() { }
    }
}
