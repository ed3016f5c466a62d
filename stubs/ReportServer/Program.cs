// Stands for the game's bug-report server, which cannot be had here: written for this build (see README). It listens on
// 127.0.0.1 (port 8087, or the first argument), takes the report form that the game posts to its report address (the game's
// requests reach it through the HTTP proxy setting, HTTP_PROXY=http://127.0.0.1:8087), saves each report's fields and
// files in a numbered folder under Reports/ beside the program and answers with that folder's name.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ReportServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			WebApplication app = Start(args.Length > 0 ? int.Parse(args[0]) : 8087, Path.Combine(AppContext.BaseDirectory, "Reports"));
			Console.WriteLine("[reports] listening on " + string.Join(", ", app.Urls) + ", saving to " + Path.Combine(AppContext.BaseDirectory, "Reports"));
			app.WaitForShutdown();
		}

		public static WebApplication Start(int port, string folder)
		{
			WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
			builder.Logging.ClearProviders();
			WebApplication app = builder.Build();
			app.Urls.Add("http://127.0.0.1:" + port);
			app.MapPost("/bugreporting/send_report.php", (Func<HttpRequest, Task<string>>)(async request =>
			{
				IFormCollection form = await request.ReadFormAsync();
				string dir;
				lock (app)
				{
					int n = 1;
					while (Directory.Exists(dir = Path.Combine(folder, "report" + n))) n++;
					Directory.CreateDirectory(dir);
				}
				foreach (var field in form) File.WriteAllText(Path.Combine(dir, field.Key + ".txt"), field.Value.ToString());
				foreach (IFormFile file in form.Files)
					using (Stream s = File.Create(Path.Combine(dir, file.Name + (file.Name == "screenshot" ? ".png" : ".txt"))))
						await file.CopyToAsync(s);
				Console.WriteLine("[reports] saved " + dir + ": " + form["summary"]);
				return "Report saved as " + Path.GetFileName(dir);
			}));
			app.Start();
			return app;
		}
	}
}
