using System;
using System.Configuration;
using System.Threading;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace AjaxionTest
{
	/// <summary>
	/// Page that answers client callbacks named "textTest", replying as text/xml through the event
	/// consumer.
	/// </summary>
	public class AjaxCallbackPage : System.Web.UI.Page
	{
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Holds the request thread for 700 ms before every callback reply.
				Thread.Sleep(700);
				Ajaxion.AjaxionEventConsumer consumer = new Ajaxion.AjaxionEventConsumer(this.Context, "textTest", "text/xml");
				consumer.ConsumeEvent(consumer.Parameters);
			}

			catch (ThreadAbortException)
			{
				// Catch from the response.End()
			}

			catch(Exception ex)
			{
				// The log file name is reread from app settings on each failure.
				Audit.FileLog.LogFileName = ConfigurationSettings.AppSettings["logFileName"];
				Audit.FileLog.LogLine("\nException: " + ex.Message + "\nTrace: " + ex.StackTrace);
			}
		}

	}
}
