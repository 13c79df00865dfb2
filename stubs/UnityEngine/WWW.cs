// Stands in for Unity's WWW and WWWForm: real HTTP in the background, a GET, or a POST of the form
// as application/x-www-form-urlencoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        long received;
        long length;

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public float progress
        {
            get { return isDone ? 1 : length > 0 ? (float)received / length : 0; }
        }

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            Task.Run(() => Load(url, form));
        }

        async Task Load(string url, WWWForm form)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null)
                {
                    request.Content = new FormUrlEncodedContent(form.fields);
                }
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                length = response.Content.Headers.ContentLength ?? 0;
                Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token);
                MemoryStream body = new MemoryStream();
                byte[] buffer = new byte[65536];
                int read;
                while ((read = await stream.ReadAsync(buffer, cancel.Token)) > 0)
                {
                    body.Write(buffer, 0, read);
                    received += read;
                }
                bytes = body.ToArray();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            isDone = true;
        }

        public void Dispose()
        {
            cancel.Cancel();
        }
    }
}
