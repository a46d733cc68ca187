using System;
using System.Threading;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace AjaxionTest
{
	public class AjaxCallbackWs : System.Web.Services.WebService
	{
		#region Component Designer generated code
		
		//Required by the Web Services Designer 
		private IContainer components = null;
				
		public AjaxCallbackWs()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();

			Audit.FileLog.LogFileName = ConfigurationSettings.AppSettings["logFileName"];
		}
		
		/// <summary> 
		///		Required method for Designer support - do not modify 
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		
		/// <summary> 
		///		Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		#endregion

		[WebMethod]
		public void GetImageUrl()
		{
			Thread.Sleep(700);

			try
			{
				string key;
				if (Context.Request.QueryString["imageUrl"] == null)
					key = "imageUrlIe6";
				else
					key = "imageUrl";

				Ajaxion.AjaxionEventConsumer consumer = new Ajaxion.AjaxionEventConsumer(Context, key, "text/plain");
				consumer.ConsumeEvent("images/" + consumer.Parameters);
			}

			catch (ThreadAbortException)
			{
				// Catch from the response.End()
			}

			catch(Exception ex)
			{
				Audit.FileLog.LogLine("\nException: " + ex.Message + "\nTrace: " + ex.StackTrace);
			}
		}

		[WebMethod]
		public void GetImageBinary()
		{
			Thread.Sleep(700);

			try
			{
				Ajaxion.AjaxionEventConsumer consumer = new Ajaxion.AjaxionEventConsumer(Context, "imageBina", "text/plain");
				string fileName = Server.MapPath(@"images\" + consumer.Parameters);
				string url = "ImageLoaderHandler.ashx?imageFile=" + fileName;

				consumer.ConsumeEvent(url);
			}

			catch (ThreadAbortException)
			{
				// Catch from the response.End()
			}

			catch(Exception ex)
			{
				Audit.FileLog.LogLine("\nException: " + ex.Message + "\nTrace: " + ex.StackTrace);
			}
		}

		[WebMethod]
		public void GetXmlHtml()
		{
			Thread.Sleep(700);

			try
			{
				Ajaxion.AjaxionEventConsumer consumer = new Ajaxion.AjaxionEventConsumer(Context, "xmlTest", "text/HTML");
				string msg;
				if (consumer.Parameters == string.Empty)
					msg = "Receive data here.";
				else
					msg = BuildResponse(consumer.Parameters);

				consumer.ConsumeEvent(msg);
			}

			catch (ThreadAbortException)
			{
				// Catch from the response.End()
			}

			catch(Exception ex)
			{
				Audit.FileLog.LogLine("\nException: " + ex.Message + "\nTrace: " + ex.StackTrace);
			}
		}

		[WebMethod]
		public void GetLevel()
		{
			try 
			{
				Ajaxion.AjaxionEventConsumer consumer = new Ajaxion.AjaxionEventConsumer(Context, "showLevel", "text/HTML");
				int maxShow = Convert.ToInt32(consumer.Parameters);

				if (!ThreadingTest.IsWorkDone && !ThreadingTest.IsWorking)
					ThreadingTest.StartThread();

				Thread.Sleep(700);

				string msg;
				int level = ThreadingTest.Level;

				if (level < ThreadingTest.MaxLevel && !ThreadingTest.IsWorkDone)
				{
					int show = maxShow * level / ThreadingTest.MaxLevel;
					if (show == 0)
						show = 1;

					msg = new String('|', show);
				}
				else
				{
					level = 0;
					msg = string.Empty;
				}

				consumer.ConsumeEvent(msg);
			}

			catch (ThreadAbortException)
			{
				// Catch from the response.End()
			}

			catch(Exception ex)
			{
				Audit.FileLog.LogLine("\nException: " + ex.Message + "\nTrace: " + ex.StackTrace);
			}
		}

		[WebMethod]
		public void ResetLevel()
		{
			Thread.Sleep(700);

			try
			{
				ThreadingTest.StopThread();
				ThreadingTest.SetLevel(0);

				Ajaxion.AjaxionEventConsumer consumer = new Ajaxion.AjaxionEventConsumer(Context, "resetLevel", "text/HTML");
				consumer.ConsumeEvent();
			}

			catch (ThreadAbortException)
			{
				// Catch from the response.End()
			}

			catch(Exception ex)
			{
				Audit.FileLog.LogLine("\nException: " + ex.Message + "\nTrace: " + ex.StackTrace);
			}
		}

		private string BuildResponse(string param)
		{
			string xmlTable = string.Empty;

			try
			{
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.LoadXml(param);

				StringBuilder sb = new StringBuilder("<TABLE id='injected' border='1' cellSpacing='1' cellPadding='1' align='center' bgColor='lightgrey'><TR>");

				XmlNode node;
				for (int i = 0; i < xDoc.FirstChild.ChildNodes.Count; i++)
				{
					node = xDoc.FirstChild.ChildNodes[i];
					sb.AppendFormat("<TD>{0}</TD>", HttpUtility.HtmlEncode(node.InnerText)); 
				}
				sb.Append("</TR></TABLE>");

				xmlTable = sb.ToString();
			}

			catch(Exception ex)
			{
				Audit.FileLog.LogLine("\nException: " + ex.Message + "\nTrace: " + ex.StackTrace);
			}

			return xmlTable;
		}

		public static void GetImageBinary(HttpContext context)
		{
			try
			{
				string fileName = context.Request.QueryString["imageFile"];

				string imagesDir = Path.GetFullPath(context.Server.MapPath("images")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string fullPath = Path.GetFullPath(fileName);
				if (!fullPath.StartsWith(imagesDir, StringComparison.OrdinalIgnoreCase))
					throw new Exception("Unexpected image file...");

				using (Bitmap bitmap = new Bitmap(fullPath))
				using (MemoryStream stream = new MemoryStream())
				{
					if (fileName.LastIndexOf(".gif", StringComparison.OrdinalIgnoreCase) > 0)
						bitmap.Save(stream, ImageFormat.Gif);
					else if (fileName.LastIndexOf(".jpg", StringComparison.OrdinalIgnoreCase) > 0)
						bitmap.Save(stream, ImageFormat.Jpeg);
					else if (fileName.LastIndexOf(".png", StringComparison.OrdinalIgnoreCase) > 0)
						bitmap.Save(stream, ImageFormat.Png);
					else if (fileName.LastIndexOf(".bmp", StringComparison.OrdinalIgnoreCase) > 0)
					    bitmap.Save(stream, ImageFormat.Bmp);
					else 
						throw new Exception("Unexpected image format...");

					byte[] bytes = stream.ToArray();
					context.Response.BinaryWrite(bytes);
				}
			}

			catch(Exception ex)
			{
				Audit.FileLog.LogLine("\nException: " + ex.Message + "\nTrace: " + ex.StackTrace);
			}
		}

		#region ThreadingTest class
		internal class ThreadingTest
		{
			/// <summary>
			/// Reference to current work thread
			/// </summary>
			private static Thread workThread = null;

			private static int maxLevel = 100;
			public static int MaxLevel { get { return maxLevel; } }

			/// <summary>
			/// Current level of thread progress
			/// </summary>
			private static int level = 0;
			public static int Level { get { return level; } }

			/// <summary>
			/// Is thread over with its task?
			/// </summary>
			private static bool done = false;
			public static bool IsWorkDone { get { return done; } }

			private static bool isWorking = false;
			public static bool IsWorking { get { return isWorking; } }

			/// <summary>
			/// Update current level of progress
			/// </summary>
			public static void SetLevel(int currentLevel)
			{
				ThreadingTest.level = currentLevel;
			}

			public static void StartThread()
			{
				// Abort any thread in progress
				if (workThread != null)
					workThread.Abort();

				// Start a clean work thread
				workThread = new Thread(new ThreadStart(Work));
				workThread.Start();
			}

			public static void StopThread()
			{
				// Abort any thread in progress
				if (workThread != null)
					workThread.Abort();
				
				workThread = null;	// Give resources back to the GC

				isWorking = done = false;
			}

			/// <summary>
			/// Do the work that our Work thread performs
			/// </summary>
			public static void Work()
			{
				try 
				{
					SetLevel(0);
					done = false;

					isWorking = true;
					ThreadWorker worker = new ThreadWorker(maxLevel);
					worker.Count();

					done = true;
					isWorking = false;
				}

				catch(ThreadAbortException)
				{
					// Catch from thread abortion
				}
				
				catch(Exception)
				{
					done = false;
				}

				finally
				{
					// Let go of this thread's own reference only: a newer worker may stand there by now
					Interlocked.CompareExchange(ref workThread, null, Thread.CurrentThread); // Give resources back to the GC
				}
			}

			#region ThreadWorker class
			/// <summary>
			/// Class performing a work equal to max level of progress
			/// </summary>
			internal class ThreadWorker
			{
				private int maxIndex;

				/// <summary>
				/// The level of progress for current thread
				/// </summary>
				private int level;
				public int Level { get { return level; } }

				/// <summary>
				/// Set the number of steps to count
				/// </summary>
				public ThreadWorker(int maxLevel)
				{
					this.maxIndex = maxLevel;
				}

				/// <summary>
				/// Count to simulate threaded work
				/// </summary>
				public void Count()
				{
					for (int index = 0; index < maxIndex; index ++)
					{
						ThreadingTest.SetLevel(index);
						Thread.Sleep(500);
					}
				}
			}
			#endregion
			
		}// End ThreadingTest

		#endregion
	}
}
