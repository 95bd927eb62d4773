// Stand-in for Unity's UnityEngine.WWW and WWWForm: real file:// reads and HTTP(S) with HttpClient (Unity is not rebuilt here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>A download; a coroutine that yields it goes on when it is done. file:// URLs are read at once.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task task;
        byte[] data;
        string failure;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                var path = url.Substring(7).TrimStart('/');
                if (!Path.IsPathRooted(path)) path = "/" + path;
                try { data = File.ReadAllBytes(path); }
                catch (Exception e) { failure = "Cannot connect to destination host: " + e.Message; }
                task = Task.CompletedTask;
            }
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                task = Task.Run(() => Fetch(url, form));
            else
            {
                failure = "Unsupported protocol in URL: " + url;
                task = Task.CompletedTask;
            }
        }

        async Task Fetch(string url, WWWForm form)
        {
            try
            {
                using (var response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, form.Content()))
                {
                    var body = await response.Content.ReadAsByteArrayAsync();
                    if (response.IsSuccessStatusCode) data = body;
                    else failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) { failure = e.Message; }
        }

        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;
        /// <summary>Null on success (or while not done), the reason otherwise.</summary>
        public string error => isDone ? failure : null;
        public byte[] bytes => isDone && data != null ? data : new byte[0];

        /// <summary>A new texture of the downloaded image (8x8 when it isn't one).</summary>
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture) => texture.Decode(bytes);

        /// <summary>Lets go of the downloaded data.</summary>
        public void Dispose() => data = null;
    }

    public class WWWForm
    {
        readonly List<(string name, HttpContent content, string fileName)> parts = new List<(string, HttpContent, string)>();

        public void AddField(string fieldName, string value) => parts.Add((fieldName, new StringContent(value), null));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            var content = new ByteArrayContent(contents);
            content.Headers.ContentType = new MediaTypeHeaderValue(mimeType ?? "application/octet-stream");
            parts.Add((fieldName, content, fileName ?? "file.dat"));
        }

        internal HttpContent Content()
        {
            // This stub always posts multipart/form-data, while Unity's WWWForm sends
            // application/x-www-form-urlencoded when the form holds no binary data.
            var multipart = new MultipartFormDataContent();
            foreach (var (name, content, fileName) in parts)
                if (fileName == null) multipart.Add(content, name);
                else multipart.Add(content, name, fileName);
            return multipart;
        }
    }
}
