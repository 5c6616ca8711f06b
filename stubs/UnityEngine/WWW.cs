// Stand-in for the engine's web requests. Every http(s) request goes to APP_SERVER_URL (path and query kept), so
// the hosts the scripts name reach this machine; file:// reads the file. Requests are synchronous: isDone is true
// at once, and `yield return www` resumes on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
		internal readonly List<KeyValuePair<string, byte[]>> m_files = new List<KeyValuePair<string, byte[]>>();
		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddBinaryData(string fieldName, byte[] contents) { m_files.Add(new KeyValuePair<string, byte[]>(fieldName, contents)); }
	}

	public class WWW : YieldInstruction
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly string m_url;

		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public string text { get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); } }

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			m_url = url;
			try
			{
				if (url.StartsWith("file://"))
				{
					bytes = File.ReadAllBytes(url.Substring("file://".Length));
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, ServerAddress(url));
				if (form != null)
				{
					MultipartFormDataContent content = new MultipartFormDataContent();
					foreach (KeyValuePair<string, string> field in form.m_fields)
						content.Add(new StringContent(field.Value ?? string.Empty), field.Key);
					foreach (KeyValuePair<string, byte[]> file in form.m_files)
						content.Add(new ByteArrayContent(file.Value), file.Key, file.Key + ".jpg");
					request.Content = content;
				}
				HttpResponseMessage response = s_client.Send(request);
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
					return;
				}
				bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		/// <summary>The address on APP_SERVER_URL that stands for an http(s) address the scripts name.</summary>
		public static string ServerAddress(string url)
		{
			Uri uri = new Uri(url);
			string server = Environment.GetEnvironmentVariable("APP_SERVER_URL");
			if (string.IsNullOrEmpty(server))
				return url;
			return server.TrimEnd('/') + uri.PathAndQuery;
		}

		public Texture2D texture
		{
			get
			{
				Texture2D texture = new Texture2D(2, 2);
				texture.name = Path.GetFileName(new Uri(m_url.Replace(" ", "%20")).AbsolutePath);
				if (bytes != null)
					texture.LoadImage(bytes);
				return texture;
			}
		}

		public Texture2D textureNonReadable
		{
			get
			{
				Texture2D texture = this.texture;
				texture.m_readable = false;
				return texture;
			}
		}
	}
}
