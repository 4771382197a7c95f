// Stand-in for Unity's WWW and WWWForm: real HTTP requests (form POST, urlencoded UTF-8).
// The frame loop waits for the answers of the requests in flight, so a request takes one frame and runs are repeatable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data
        {
            get
            {
                return Encoding.UTF8.GetBytes(string.Join("&", m_fields.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))));
            }
        }
    }

    public sealed class WWW : IDisposable
    {
        /// <summary>
        /// Unlike Unity's WWW, progress here is only 0 or 1, never a fraction.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly List<WWW> s_inFlight = new List<WWW>();
        readonly Task m_task;
        byte[] m_bytes = new byte[0];

        public string url { get; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(m_bytes) : ""; } }
        /// <summary>
        /// Stays empty in this stub; Unity fills it from the response.
        /// </summary>
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            HttpRequestMessage req;
            if (form == null) req = new HttpRequestMessage(HttpMethod.Get, url);
            else
                req = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new ByteArrayContent(form.data) { Headers = { { "Content-Type", "application/x-www-form-urlencoded" } } }
                };
            lock (s_inFlight) s_inFlight.Add(this);
            m_task = Send(req);
        }

        async Task Send(HttpRequestMessage req)
        {
            try
            {
                using (HttpResponseMessage resp = await s_client.SendAsync(req).ConfigureAwait(false))
                {
                    m_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e) { error = e is TaskCanceledException ? "timed out" : e.GetBaseException().Message; }
        }

        // Called by the frame loop: waits for the answers, then marks them done.
        internal static void CompleteAll()
        {
            WWW[] pending;
            lock (s_inFlight) pending = s_inFlight.ToArray();
            foreach (WWW w in pending)
            {
                w.m_task.Wait();
                w.isDone = true;
                lock (s_inFlight) s_inFlight.Remove(w);
            }
        }
        public static int InFlight { get { lock (s_inFlight) return s_inFlight.Count; } }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace("+", " ")); }
        /// <summary>
        /// Does nothing here; Unity's Dispose aborts the request.
        /// </summary>
        public void Dispose() { }
    }
}
