using System;
using System.Configuration;
using System.Web;

namespace AjaxionTest
{
	/// <summary>
	/// Answers the ImageLoaderHandler.ashx?imageFile=... URL that GetImageBinary hands to the browser
	/// </summary>
	public class ImageLoaderHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			Audit.FileLog.LogFileName = ConfigurationSettings.AppSettings["logFileName"];
			AjaxCallbackWs.GetImageBinary(context);
			// Ended here as the web methods end their events: under fastcgi-mono-server4 an empty
			// answer that the pipeline ends by itself sometimes loses its headers, and nginx answers 502.
			context.Response.End();
		}
	}
}
