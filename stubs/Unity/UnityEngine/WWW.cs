// Stand-in for Unity's UnityEngine.WWW: a real HTTP request on a background task (the host, Unity, cannot run here).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient();

		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_Done;
		long m_Received, m_Length = -1;
		byte[] m_Bytes = new byte[0];

		public string url { get; private set; }

		public WWW(string url) : this(url, null) { }
		public WWW(string url, byte[] postData)
		{
			this.url = url;
			Task.Run(() => Fetch(postData));
		}

		async Task Fetch(byte[] postData)
		{
			try
			{
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				using (HttpResponseMessage resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
				{
					m_Length = resp.Content.Headers.ContentLength ?? -1;
					MemoryStream ms = new MemoryStream();
					using (Stream s = await resp.Content.ReadAsStreamAsync())
					{
						byte[] buf = new byte[16384];
						int n;
						while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token)) > 0)
						{
							ms.Write(buf, 0, n);
							Interlocked.Add(ref m_Received, n);
						}
					}
					m_Bytes = ms.ToArray();
				}
			}
			catch (Exception) { }
			// Any failure, including cancellation by Dispose, ends here with isDone true and empty
			// bytes and text, and nothing records an error; Unity's WWW would report it in its
			// error string.
			m_Done = true;
		}

		public bool isDone { get { return m_Done; } }
		public float progress
		{
			get
			{
				if (m_Done) return 1f;
				long len = Interlocked.Read(ref m_Length);
				return len > 0 ? Math.Min(1f, (float)Interlocked.Read(ref m_Received) / len) : 0f;
			}
		}
		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
		public string text
		{
			get
			{
				if (!m_Done) return "";
				string s = Encoding.UTF8.GetString(m_Bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}
		public Texture2D texture
		{
			get
			{
				// Named after the file the URL asks for (after its last '/' or '='), so the host can press a button showing it.
				Texture2D t = new Texture2D(2, 2);
				t.name = url.Substring(Math.Max(url.LastIndexOf('/'), url.LastIndexOf('=')) + 1);
				LoadImageIntoTexture(t);
				return t;
			}
		}
		public void LoadImageIntoTexture(Texture2D tex) { if (m_Done) tex.LoadImage(m_Bytes); }

		public void Dispose() { m_Cancel.Cancel(); }
	}
}
