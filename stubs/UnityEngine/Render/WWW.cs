// Stand-in for the Unity engine's WWW and WWWForm (scripting API), written for this build: see README.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	// A real HTTP request (GET, or POST of the form) run in the background; yielding it waits until it is done.
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient client = new HttpClient();
		volatile bool done;
		byte[] data = new byte[0];
		string err;

		public WWW(string url, WWWForm form) { Task.Run(() => Send(url, form)); }

		async Task Send(string url, WWWForm form)
		{
			try
			{
				using (HttpResponseMessage r = form == null ? await client.GetAsync(url) : await client.PostAsync(url, form.Build()))
				{
					data = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e) { err = e.InnerException?.Message ?? e.Message; }
			done = true;
		}

		public string error => done ? err : null;
		public byte[] bytes => done ? data : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		public float uploadProgress => done ? 1f : 0f;
		public override bool keepWaiting => !done;
		public void Dispose() { }
	}

	public class WWWForm
	{
		readonly List<Func<HttpContent>> parts = new List<Func<HttpContent>>();
		readonly List<string> names = new List<string>(), files = new List<string>();

		public void AddField(string fieldName, string value) => Add(fieldName, null, () => new StringContent(value ?? "", Encoding.UTF8));
		public void AddBinaryData(string fieldName, byte[] contents) => Add(fieldName, fieldName + ".dat", () =>
		{
			var c = new ByteArrayContent(contents ?? new byte[0]);
			c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
			return c;
		});

		void Add(string name, string file, Func<HttpContent> make) { names.Add(name); files.Add(file); parts.Add(make); }

		internal MultipartFormDataContent Build()
		{
			var m = new MultipartFormDataContent();
			for (int i = 0; i < parts.Count; i++)
				if (files[i] == null) m.Add(parts[i](), names[i]); else m.Add(parts[i](), names[i], files[i]);
			return m;
		}
	}
}
