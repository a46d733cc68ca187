/*
 * Unit tests for AjaxionEventConsumer and FileLog. Each consumer test builds an HttpContext on a
 * SimpleWorkerRequest whose flushed response goes into a StringWriter, so the writer holds exactly
 * what a browser would receive. FileLog.LogFileName is static and shared, so each log test sets it
 * before logging. The empty-name test loads its own copy of the assembly so that copy's static
 * state and file location stand apart from the compiled-in FileLog.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Ajaxion;
using Audit;
using Xunit;

namespace Tests
{
	public class AjaxionEventConsumerTests
	{
		/// <summary>
		/// xUnit creates a new class instance for each test, so every test reads its own writer.
		/// </summary>
		private readonly StringWriter output = new StringWriter();

		private HttpContext Context(string query)
		{
			return new HttpContext(new SimpleWorkerRequest("page.aspx", query, output));
		}

		/// <summary>
		/// Runs an action that ends the response, whose Response.End may abort the thread
		/// </summary>
		private static void Ending(Action action)
		{
			try
			{
				action();
			}
			catch (ThreadAbortException)
			{
				// Cancelling the pending abort lets the test go on to its asserts after the
				// response has ended.
				Thread.ResetAbort();
			}
		}

		[Fact]
		public void ParametersAreTheQueryValueUnderTheEventId()
		{
			// The value under the event id is URL-decoded (%20 becomes a space), and a missing key
			// gives an empty string rather than null.
			Assert.Equal("a b", new AjaxionEventConsumer(Context("other=x&ev=a%20b"), "ev", "text/xml").Parameters);
			Assert.Equal(string.Empty, new AjaxionEventConsumer(Context("other=x"), "ev", "text/xml").Parameters);
		}

		[Fact]
		public void ConstructorRefusesAMissingContextEventIdOrFormat()
		{
			// Assert.Throws matches the exact type, so the constructor must throw a plain
			// Exception and not a subclass.
			Assert.Throws<Exception>(() => new AjaxionEventConsumer(null, "ev", "text/xml"));
			Assert.Throws<Exception>(() => new AjaxionEventConsumer(Context(""), "", "text/xml"));
			Assert.Throws<Exception>(() => new AjaxionEventConsumer(Context(""), "ev", ""));
		}

		[Fact]
		public void NothingWrittenAfterConsumeEventReachesTheBrowser()
		{
			HttpContext context = Context("");
			Ending(() => new AjaxionEventConsumer(context, "ev", "text/xml").ConsumeEvent("<data/>"));
			// This write and flush come after ConsumeEvent, and the assert shows none of it
			// reaches the writer.
			context.Response.Write("rest of the page");
			context.Response.Flush();
			Assert.Equal("<data/>", output.ToString());
		}

		[Fact]
		public void ConsumeEventWritesOnlyTheBytesWithTheFormat()
		{
			HttpContext context = Context("");
			AjaxionEventConsumer consumer = new AjaxionEventConsumer(context, "ev", "image/png");
			// Text buffered before ConsumeEvent is discarded, so the writer holds only the five
			// bytes.
			context.Response.Write("buffered before");
			Ending(() => consumer.ConsumeEvent(Encoding.ASCII.GetBytes("bytes")));
			Assert.Equal("image/png", context.Response.ContentType);
			Assert.Equal("bytes", output.ToString());
		}

		[Fact]
		public void AStreamedAnswerDeliversEachWriteInOrder()
		{
			HttpContext context = Context("");
			AjaxionEventConsumer consumer = new AjaxionEventConsumer(context, "ev", "text/plain");
			context.Response.Write("buffered before");
			// ResponseStart drops the earlier buffered text, and the string and byte writes that
			// follow arrive joined in call order.
			consumer.ResponseStart();
			consumer.ResponseWrite("one ");
			consumer.ResponseWrite(Encoding.ASCII.GetBytes("two "));
			consumer.ResponseWrite("three");
			Ending(() => consumer.ResponseEnd());
			Assert.Equal("text/plain", context.Response.ContentType);
			Assert.Equal("one two three", output.ToString());
		}
	}

	public class FileLogTests
	{
		/// <summary>
		/// A fresh GUID folder for each instance keeps log files from separate tests apart.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		[Fact]
		public void LogLineCreatesTheNamedFileAndAppendsCrLfLines()
		{
			Directory.CreateDirectory(folder);
			FileLog.LogFileName = Path.Combine(folder, "test.log");
			FileLog.LogLine("first");
			FileLog.LogLine("second");
			Assert.Equal("first\r\nsecond\r\n", File.ReadAllText(FileLog.LogFileName));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void AnEmptyNameLogsBesideTheAssembly()
		{
			// A folder whose name holds ".exe" keeps its name; only the file's extension becomes .log.
			string assemblyFolder = Path.Combine(folder, "app.exe.d");
			Directory.CreateDirectory(assemblyFolder);
			string copy = Path.Combine(assemblyFolder, "Audit.dll");
			File.Copy(typeof(FileLog).Assembly.Location, copy);
			// Reflection is needed because the type loaded from the copy is distinct from the
			// FileLog this project references.
			Type fileLog = Assembly.LoadFile(copy).GetType("Audit.FileLog");
			fileLog.GetProperty("LogFileName").SetValue(null, string.Empty);
			fileLog.GetMethod("LogLine").Invoke(null, new object[] { "beside" });
			Assert.Equal("beside\r\n", File.ReadAllText(Path.Combine(assemblyFolder, "Audit.log")));
			Directory.Delete(folder, true);
		}
	}
}
