// Stand-in for the Unity engine: Networking.UnityWebRequest, real HTTP through System.Net.Http.
// The request runs on a background task; a request that cannot connect completes with an error,
// as the engine's does.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		static HttpClient sClient = new HttpClient();

		string mUrl;
		string mMethod;
		HttpContent mContent;
		Dictionary<string, string> mHeaders = new Dictionary<string, string>();
		CancellationTokenSource mCancel = new CancellationTokenSource();
		UnityWebRequestAsyncOperation mOperation;
		volatile bool mDone;
		volatile string mError;
		volatile bool mNetworkError;
		long mResponseCode;

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			mUrl = url;
			mMethod = method;
			this.downloadHandler = downloadHandler;
			if (uploadHandler != null)
				mContent = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
		}

		public DownloadHandler downloadHandler { get; set; }
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public bool isDone { get { return mDone; } }
		public string error { get { return mError; } }
		public bool isNetworkError { get { return mNetworkError; } }
		public bool isHttpError { get { return mDone && !mNetworkError && mResponseCode >= 400; } }
		public long responseCode { get { return Interlocked.Read(ref mResponseCode); } }

		public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "POST", new DownloadHandler(), null);
			MultipartFormDataContent form = new MultipartFormDataContent();
			foreach (IMultipartFormSection section in multipartFormSections)
			{
				ByteArrayContent part = new ByteArrayContent(section.sectionData ?? new byte[0]);
				if (!string.IsNullOrEmpty(section.contentType))
					part.Headers.TryAddWithoutValidation("Content-Type", section.contentType);
				if (section.fileName != null)
					form.Add(part, section.sectionName, section.fileName);
				else
					form.Add(part, section.sectionName);
			}
			request.mContent = form;
			return request;
		}

		public static UnityWebRequest Put(string uri, byte[] bodyData)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "PUT", new DownloadHandler(), null);
			request.mContent = new ByteArrayContent(bodyData ?? new byte[0]);
			return request;
		}

		public void SetRequestHeader(string name, string value)
		{
			// Unlike the engine, which throws InvalidOperationException once the request has been
			// sent, this stub stores the header at any time. A header added after SendWebRequest
			// reaches the request only if the background Run has not yet read the dictionary.
			mHeaders[name] = value;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (mOperation != null)
				return mOperation;
			mOperation = new UnityWebRequestAsyncOperation(this);
			Task.Run(Run);
			return mOperation;
		}

		async Task Run()
		{
			try
			{
				HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(mMethod), mUrl);
				message.Content = mContent;
				foreach (KeyValuePair<string, string> header in mHeaders)
				{
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
				using (HttpResponseMessage response = await sClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, mCancel.Token))
				{
					Interlocked.Exchange(ref mResponseCode, (long)response.StatusCode);
					DownloadHandler handler = downloadHandler;
					if (handler != null && response.Content.Headers.ContentLength.HasValue)
						handler.ReceiveContentLength((int)response.Content.Headers.ContentLength.Value);
					using (System.IO.Stream body = await response.Content.ReadAsStreamAsync())
					{
						DownloadHandlerScript script = handler as DownloadHandlerScript;
						byte[] buffer = script != null && script.mBuffer != null && script.mBuffer.Length > 0 ? script.mBuffer : new byte[8192];
						int read;
						while ((read = await body.ReadAsync(buffer, 0, buffer.Length, mCancel.Token)) > 0)
						{
							if (handler != null && !handler.ReceiveData(buffer, read))
							{
								Fail("Download handler aborted the request", false);
								return;
							}
						}
					}
					if (handler != null)
						handler.CompleteContent();
					if ((int)response.StatusCode >= 400)
						mError = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (OperationCanceledException)
			{
				Fail("Request aborted", true);
				return;
			}
			catch (Exception e)
			{
				Fail(e is HttpRequestException ? "Cannot connect to destination host" : e.Message, true);
				return;
			}
			mDone = true;
		}

		void Fail(string message, bool networkError)
		{
			mError = message;
			mNetworkError = networkError;
			mDone = true;
		}

		public void Abort()
		{
			mCancel.Cancel();
			if (mOperation == null)
				Fail("Request aborted", true);
		}

		public void Dispose()
		{
			mCancel.Cancel();
			if (disposeDownloadHandlerOnDispose && downloadHandler != null)
				downloadHandler.Dispose();
		}
	}
}
