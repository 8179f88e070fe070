/*
 * Serves a releases page on the address from KTOX_UPDATE_URL and calls the private
 * GetLatestVersion through reflection. The version is taken from the download link's file name.
 */
using ktox.Utils;
using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ktox.Tests
{
	public class UpdateCheckerTests
	{
		[Fact]
		public void TheLatestVersionIsTakenFromADownloadLinkWithAnExtension()
		{
			// Serves the releases page on the address that the test command gives in KTOX_UPDATE_URL.
			using (var listener = new HttpListener()) {
				listener.Prefixes.Add(Environment.GetEnvironmentVariable("KTOX_UPDATE_URL"));
				listener.Start();
				// The call returns a running Task, so GetContext can then receive its request.
				var latest = (Task<string>)typeof(UpdateChecker).GetMethod("GetLatestVersion", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
				var context = listener.GetContext();
				var page = Encoding.UTF8.GetBytes("<a href=\"/projects/ktx/downloads/7/KTX-1.2.3.zip\">KTX 1.2.3</a>");
				context.Response.OutputStream.Write(page, 0, page.Length);
				context.Response.Close();
				// Result waits until the task has read the page.
				Assert.Equal("1.2.3", latest.Result);
			}
		}
	}
}
