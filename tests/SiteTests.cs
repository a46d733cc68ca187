using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts the test site with its start script before the site tests and stops it after them.
	/// </summary>
	public class Site : IDisposable
	{
		/// <summary>
		/// site.sh must serve the site at this fixed address.
		/// </summary>
		public const string Url = "http://127.0.0.1:8080/";
		public static readonly string Folder = FindFolder();

		public Site()
		{
			Run("start");
		}

		public void Dispose()
		{
			Run("stop");
		}

		private static void Run(string verb)
		{
			// Quoting the script path keeps a folder name that contains spaces as one argument to
			// sh, which is started directly rather than through a shell.
			Process process = Process.Start(new ProcessStartInfo("sh", "\"" + Path.Combine(Folder, "site.sh") + "\" " + verb) { UseShellExecute = false });
			process.WaitForExit();
			// A nonzero exit makes the fixture throw, so the tests fail instead of running against
			// no server.
			if (process.ExitCode != 0)
				throw new Exception("site.sh " + verb + " failed");
		}

		private static string FindFolder()
		{
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			// Climbs from the test binaries' folder through its parents until one holds
			// AjaxionTest/site.sh.
			while (!File.Exists(Path.Combine(dir.FullName, "AjaxionTest", "site.sh")))
				dir = dir.Parent;
			return Path.Combine(dir.FullName, "AjaxionTest");
		}
	}

	/// <summary>
	/// One Site is created before the first test in the collection and disposed after the last, and
	/// tests in one collection do not run in parallel.
	/// </summary>
	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<Site>
	{
	}

	[Collection("site")]
	public class SiteTests
	{
		private static string Get(string path)
		{
			return new WebClient().DownloadString(Site.Url + path);
		}

		private static string Post(string path)
		{
			// UploadString sends a POST, here with an empty body, so the event parameters travel
			// in the query string.
			return new WebClient().UploadString(Site.Url + path, "");
		}

		/// <summary>
		/// What the site appends to the file that logFileName names while the action runs
		/// </summary>
		private static string Logged(Action action)
		{
			string logFile = Path.Combine(Site.Folder, "src", "ajaxion.log");
			// Only text added after this point is returned; with 120 characters before and 170
			// after, the last 50 come back. A missing file counts as empty.
			int before = File.Exists(logFile) ? File.ReadAllText(logFile).Length : 0;
			action();
			return File.ReadAllText(logFile).Substring(before);
		}

		[Fact]
		public void DefaultPageHasItsControlsAndPostsBackText()
		{
			string page = Get("");
			Assert.Contains("<script type=\"text/javascript\" src=\"ajaxion.js\">", page);
			// ASP.NET HTML-encodes attribute values, so the apostrophes appear as &#39;.
			Assert.Contains("ajaxion.Call(&#39;POST&#39;, &#39;AjaxCallbackWs.asmx/GetImageUrl&#39;, &#39;imageUrl&#39;, GetImageUrl);", page);
			Assert.Contains("ajaxion.Call(&#39;POST&#39;, &#39;AjaxCallbackWs.asmx/GetImageUrl&#39;, &#39;imageUrlIe6&#39;, GetImageUrl);", page);
			Assert.Contains("ajaxion.Post(&#39;AjaxCallbackWs.asmx/GetImageBinary&#39;, &#39;imageBina&#39;, GetImageBinary);", page);
			Assert.Contains("Call: function (method, url, eventId, callback)", Get("ajaxion.js"));

			NameValueCollection form = new NameValueCollection();
			foreach (string field in new string[] { "__VIEWSTATE", "__EVENTVALIDATION" })
				form[field] = Regex.Match(page, "id=\"" + field + "\" value=\"([^\"]*)\"").Groups[1].Value;
			form["text"] = "posted back";
			// Sending the button's name and caption makes ASP.NET raise that button's click on
			// postback.
			form["btnShowTextAspNet"] = "Show text (ASP.NET)";
			WebClient client = new WebClient();
			Assert.Matches("<input [^>]*value=\"posted back\"[^>]* id=\"result\"", client.Encoding.GetString(client.UploadValues(Site.Url + "Default.aspx", form)));
		}

		[Fact]
		public void TextTestAnswersItsParameterAsXml()
		{
			string xml = "<r a=\"1\">x &amp; y</r>";
			foreach (string page in new string[] { "Default.aspx", "AjaxCallbackPage.aspx" })
			{
				WebClient client = new WebClient();
				// EscapeDataString carries the quotes, ampersand and brackets intact, and the body
				// must equal the input exactly.
				Assert.Equal(xml, client.DownloadString(Site.Url + page + "?textTest=" + Uri.EscapeDataString(xml)));
				Assert.Equal("text/xml", client.ResponseHeaders["Content-Type"]);
			}
		}

		[Fact]
		public void GetImageUrlAnswersTheImagePath()
		{
			Assert.Equal("images/a.gif", Post("AjaxCallbackWs.asmx/GetImageUrl?imageUrl=a.gif"));
			// The same method reads either the imageUrl or the imageUrlIe6 event id, and it
			// answers POST as well as GET.
			Assert.Equal("images/b.png", Get("AjaxCallbackWs.asmx/GetImageUrl?imageUrlIe6=b.png"));
		}

		[Fact]
		public void GetImageBinaryPointsAtTheHandlerThatStreamsTheImage()
		{
			// Pairs of file extension and the leading bytes of that format's file signature.
			string[][] formats = { new string[] { "gif", "GIF8" }, new string[] { "jpg", "\xFF\xD8\xFF" }, new string[] { "png", "\x89PNG" }, new string[] { "bmp", "BM" } };
			foreach (string[] format in formats)
			{
				string url = Post("AjaxCallbackWs.asmx/GetImageBinary?imageBina=blank." + format[0]);
				Assert.Equal("ImageLoaderHandler.ashx?imageFile=" + Path.Combine(Site.Folder, "src", "images", "blank." + format[0]), url);
				byte[] image = new WebClient().DownloadData(Site.Url + url);
				// Casting each byte to char maps 0xFF to '\xFF' one for one, which text decoding
				// could alter.
				Assert.StartsWith(format[1], new string(Array.ConvertAll(image, b => (char)b)));
			}

			// Asking the handler for a file that is not an image yields an empty body and a logged
			// exception.
			string refused = Logged(() => Assert.Empty(new WebClient().DownloadData(Site.Url + "ImageLoaderHandler.ashx?imageFile=" + Path.Combine(Site.Folder, "src", "Web.config"))));
			Assert.Contains("Exception: Unexpected image file...", refused);
		}

		[Fact]
		public void GetXmlHtmlAnswersATableOfTheChildren()
		{
			Assert.Contains("<TR><TD>1</TD><TD>2</TD></TR></TABLE>", Get("AjaxCallbackWs.asmx/GetXmlHtml?xmlTest=" + Uri.EscapeDataString("<r><a>1</a><b>2</b></r>")));
			// Escaped text inside a child element is HTML-encoded again in its cell.
			Assert.Contains("<TR><TD>&lt;b&gt;1&lt;/b&gt;</TD></TR>", Get("AjaxCallbackWs.asmx/GetXmlHtml?xmlTest=" + Uri.EscapeDataString("<r><a>&lt;b&gt;1&lt;/b&gt;</a></r>")));
			// With no xmlTest parameter the method answers its placeholder text.
			Assert.Equal("Receive data here.", Post("AjaxCallbackWs.asmx/GetXmlHtml"));
		}

		[Fact]
		public void GetLevelShowsTheCountAndResetLevelRestartsIt()
		{
			// The answer's length follows a level that grows between calls: one character at
			// first, 6 to 20 after three seconds, and 1 to 2 right after ResetLevel.
			Assert.Equal("|", Get("AjaxCallbackWs.asmx/GetLevel?showLevel=100"));
			Thread.Sleep(3000);
			Assert.InRange(Get("AjaxCallbackWs.asmx/GetLevel?showLevel=100").Length, 6, 20);
			Assert.Equal("", Post("AjaxCallbackWs.asmx/ResetLevel"));
			Assert.InRange(Get("AjaxCallbackWs.asmx/GetLevel?showLevel=100").Length, 1, 2);
			// Resetting again leaves the level restarted for later requests.
			Post("AjaxCallbackWs.asmx/ResetLevel");
		}

		[Fact]
		public void AFailingEventIsLogged()
		{
			// A non-numeric showLevel makes the event fail, and the failure shows up in the log.
			Assert.Contains("Exception: ", Logged(() => Get("AjaxCallbackWs.asmx/GetLevel?showLevel=abc")));
		}
	}
}
