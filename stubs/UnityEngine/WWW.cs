// Stand-in for the Unity engine: WWW, a real HTTP GET through System.Net.Http, by way of the system
// proxy (HttpClient.DefaultProxy) as it is when the request starts.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		readonly Task m_task;
		byte[] m_bytes = new byte[0];
		string m_error;

		public WWW(string url)
		{
			this.url = url;
			m_task = Run();
		}
		async Task Run()
		{
			try
			{
				using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
				using var resp = await client.GetAsync(url);
				m_bytes = await resp.Content.ReadAsByteArrayAsync();
				if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
			}
			catch (Exception e) { m_error = e.Message; }
		}

		public string url { get; }
		public bool isDone => m_task.IsCompleted;
		public string error => isDone ? m_error : null;
		public byte[] bytes => isDone ? m_bytes : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
	}
}
