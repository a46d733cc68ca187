using System;
using System.Threading;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace AjaxionTest
{
	/// <summary>
	/// Page that wires client buttons to web service calls and doubles as the "textTest" callback
	/// endpoint when that query key is present.
	/// </summary>
	public class Default : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlInputButton btnAjaxWsGetImgBinary;
		protected System.Web.UI.WebControls.Button btnShowTextAspNet;
		protected System.Web.UI.WebControls.TextBox text;
		protected System.Web.UI.WebControls.TextBox result;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnAjaxWsGetImgUrl_ie6;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnAjaxWsGetImgUrl;
		protected System.Web.UI.WebControls.HyperLink lnDragDrop;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.TextBox level;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Handlers are set on every request, postbacks included. Both image-URL buttons call
			// the same web method and differ only by the second argument.
			btnAjaxWsGetImgUrl_ie6.Attributes.Add("onClick", "ajaxion.Call('POST', 'AjaxCallbackWs.asmx/GetImageUrl', 'imageUrlIe6', GetImageUrl);");
			btnAjaxWsGetImgUrl.Attributes.Add("onClick", "ajaxion.Call('POST', 'AjaxCallbackWs.asmx/GetImageUrl', 'imageUrl', GetImageUrl);");
			btnAjaxWsGetImgBinary.Attributes.Add("onClick", "ajaxion.Post('AjaxCallbackWs.asmx/GetImageBinary', 'imageBina', GetImageBinary);");
			
			// Ajax callback using urls from client
			// HTML (get) and XML (post) callback (for URL separation only)
			// This will load this .aspx page
			if (Request.QueryString["textTest"] != null)
			{
				// Sleeps 700 ms only on callback requests; normal page loads skip the delay.
				Thread.Sleep(700);

				try
				{
					Ajaxion.AjaxionEventConsumer consumer = new Ajaxion.AjaxionEventConsumer(Context, "textTest", "text/xml");
					consumer.ConsumeEvent(consumer.Parameters);
				}

				catch (ThreadAbortException)
				{
					// Catch from the response.End()
				}

				catch(Exception ex)
				{
					Audit.FileLog.LogFileName = ConfigurationSettings.AppSettings["logFileName"];
					Audit.FileLog.LogLine("\nException: " + ex.Message + "\nTrace: " + ex.StackTrace);
				}
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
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
			btnShowTextAspNet.Click += new System.EventHandler(this.btnShowTextAspNet_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnShowTextAspNet_Click(object sender, System.EventArgs e)
		{
			// Server-side postback path: echoes the text box without any Ajax call.
			result.Text = text.Text;
		}
	}
}
