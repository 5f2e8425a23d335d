// Stand-in for the Unity engine: WWW, reads a URL (http, https or file) on a background task.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static HttpClient sClient = new HttpClient();
		Task<string> mTask;

		public WWW(string url)
		{
			mTask = Task.Run(() => Read(url));
		}

		static async Task<string> Read(string url)
		{
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				using (HttpResponseMessage response = await sClient.GetAsync(url))
				{
					if (!response.IsSuccessStatusCode)
						throw new Exception((int)response.StatusCode + " " + response.ReasonPhrase);
					return await response.Content.ReadAsStringAsync();
				}
			}
			string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
			return File.ReadAllText(path);
		}

		public bool isDone { get { return mTask.IsCompleted; } }

		public string error
		{
			get
			{
				if (!mTask.IsCompleted || !mTask.IsFaulted)
					return null;
				Exception e = mTask.Exception.GetBaseException();
				return e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
			}
		}

		public string text { get { return mTask.IsCompleted && !mTask.IsFaulted ? mTask.Result : ""; } }
	}
}
