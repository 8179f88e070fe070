/*
 * Compares the running executable's file version with the newest version found in a release page's
 * links. When the page's version is newer, it shows a dialog and opens the releases page unless
 * the dialog is cancelled. The download runs on a background task, and the continuation runs on
 * the synchronization context current when Execute is called.
 * TaskScheduler.FromCurrentSynchronizationContext throws when there is no such context, so Execute
 * must run on the UI thread after a form has been created.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ktox.Views;

namespace ktox.Utils
{
	public static class UpdateChecker
	{
		// KTOX_UPDATE_URL points the check at another server, such as one on this machine.
		static readonly string URL = Environment.GetEnvironmentVariable("KTOX_UPDATE_URL") ?? "https://releases.example/projects/ktx/";

		public static void Execute()
		{
			var currentVersion = VersionFromString(GetCurrentVersion());
			GetLatestVersion().ContinueWith(x => {
				// If the download failed, Result rethrows the error here as an AggregateException.
				var latestVersion = VersionFromString(x.Result);
				// Version compares each component numerically, so 1.10 is newer than 1.9. A null
				// latest version means no link matched and nothing is shown.
				if (latestVersion != null && currentVersion.CompareTo(latestVersion) < 0) {
					// new version
					var f = new NewVersion {
						Version = latestVersion.ToString(),
					};
					if (f.ShowDialog() != System.Windows.Forms.DialogResult.Cancel) {
						Process.Start(URL + "releases/");
					}
					f.Dispose();
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private static Task<string> GetLatestVersion()
		{
			return Task<string>.Factory.StartNew(() => {
				// Enables TLS 1.0 through 1.2 for the whole process before the request.
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls 
					| System.Net.SecurityProtocolType.Tls11 
					| System.Net.SecurityProtocolType.Tls12;
				var httpClient = new HttpClient();
				var result = httpClient.GetAsync(URL).Result;
				var text = result.Content.ReadAsStringAsync().Result;
				// The captured version must end in a digit, so from KTX-1.2.3.zip the trailing dot
				// is dropped and 1.2.3 is returned.
				var m = Regex.Match(text, @"<a href=""/projects/ktx/downloads/[0-9]+/KTX-([0-9\.]*[0-9])");
				if (m.Success) {
					return m.Groups[1].Value;
				}
				return null;
			});
		}

		private static string GetCurrentVersion()
		{
			var vi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			return vi.FileVersion;
		}

		static Version VersionFromString(string versionString)
		{
			// The Version constructor throws on text that is not two to four numeric parts.
			return versionString == null ? null : new Version(versionString);
		}
	}
}
