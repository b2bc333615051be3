// Stand-in for Unity's WWW (UnityEngine): reads a file:// url or a local path, or makes the HTTP request; a coroutine
// that yields it waits until it is done.
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IEnumerator
    {
        readonly Task<byte[]> task;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            task = Task.Run(() => Fetch(url, form));
        }

        static async Task<byte[]> Fetch(string url, WWWForm form)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return File.ReadAllBytes(new Uri(url).LocalPath);
            if (!url.Contains("://")) return File.ReadAllBytes(url);
            // Requests here time out after 30 seconds, a limit Unity's WWW does not have.
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                HttpResponseMessage r;
                if (form == null) r = await client.GetAsync(url);
                else
                {
                    var content = new MultipartFormDataContent();
                    foreach (var p in form.parts) content.Add(new ByteArrayContent(p.data), p.field, p.fileName ?? p.field);
                    r = await client.PostAsync(url, content);
                }
                r.EnsureSuccessStatusCode();
                return await r.Content.ReadAsByteArrayAsync();
            }
        }

        /// <summary>
        /// isDone is private here, though Unity's WWW exposes it as a public property.
        /// </summary>
        bool isDone { get { return task.IsCompleted; } }
        public string error { get { return isDone && task.IsFaulted ? task.Exception.GetBaseException().Message : null; } }
        public byte[] bytes { get { return isDone && !task.IsFaulted ? task.Result : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !isDone; }
        void IEnumerator.Reset() { }
    }
}
