using System;
using System.Web;

namespace Ajaxion
{
	/// <summary>
	/// These are to be implemented be developers to use Ajaxion
	/// </summary>
	public class AjaxionEventConsumer
	{
		/// <summary>
		/// Set once in the constructor and never null after it; every response method writes
		/// through this context.
		/// </summary>
		protected HttpContext contextHttp;
		protected string eventId;
		protected string parameters;
		protected string responseData = string.Empty;
		protected byte[] responseDataBytes = null;
		protected string responseFormat;

		public string Parameters
		{
			get { return parameters; }
		}

		public string ResponseData
		{
			set { responseData = value; }
			get { return responseData; }
		}

		public byte[] ResponseDataBytes
		{
			set { responseDataBytes = value; }
			get { return responseDataBytes; }
		}

		/// <summary>
		/// Constructor for the consumer
		/// </summary>
		public AjaxionEventConsumer(HttpContext contextHttp, string eventId, string responseFormat)
		{
			if (contextHttp == null) throw new Exception("Unexpected callback http context...");
			this.contextHttp = contextHttp;

			// The event id is also the query-string key that holds this event's parameters.
			if (eventId == null || eventId == string.Empty) throw new Exception("Event id null or empty...");
			this.eventId = eventId;

			if (responseFormat == null || responseFormat == string.Empty) throw new Exception("Event response format null or empty...");
			this.responseFormat = responseFormat;

			// A missing key reads as null, so it is turned into an empty string and Parameters is
			// never null.
			parameters = contextHttp.Request.QueryString[this.eventId];
			if (parameters == null) parameters = string.Empty;
		}

		/// <summary>
		/// Method that must be called to finish the event
		/// </summary>
		public void ConsumeEvent(string responseData)
		{
			this.responseData = responseData;
			ConsumeEvent();
		}

		/// <summary>
		/// Method that must be called to finish the event
		/// </summary>
		public void ConsumeEvent()
		{
			// Clear drops anything the page already buffered, so only the event's data reaches the
			// browser.
			contextHttp.Response.Clear();
			contextHttp.Response.ContentType = responseFormat;
			contextHttp.Response.Write(responseData);
			contextHttp.Response.Flush();
			// End stops the rest of the page from running, so nothing after a ConsumeEvent call
			// executes. Under Mono its abort is sometimes lost in the caller's catch and the page
			// runs on, so what it writes after the event's data is suppressed.
			contextHttp.Response.SuppressContent = true;
			contextHttp.Response.End();
		}

		/// <summary>
		/// Method that must be called to finish the event (for byte streams like images)
		/// </summary>
		public void ConsumeEvent(byte[] responseData)
		{
			this.responseDataBytes = responseData;
			contextHttp.Response.Clear();
			contextHttp.Response.ContentType = responseFormat;
			contextHttp.Response.BinaryWrite(responseData);
			contextHttp.Response.Flush();
			contextHttp.Response.End();
		}

		/// <summary>
		/// Start a streaming response and allow multiple writes afterwards
		/// </summary>
		public void ResponseStart()
		{
			// Must come before any ResponseWrite, because it clears the buffer and sets the
			// content type.
			contextHttp.Response.Clear();
			contextHttp.Response.ContentType = responseFormat;
		}

		/// <summary>
		/// Write to the open stream
		/// </summary>
		public void ResponseWrite(string responseData)
		{
			contextHttp.Response.Write(responseData);
			contextHttp.Response.Flush();
		}

		/// <summary>
		/// Write to the open stream
		/// </summary>
		public void ResponseWrite(byte[] responseData)
		{
			// Unlike the string overload, this does not flush, so the bytes stay buffered until
			// ResponseEnd.
			contextHttp.Response.BinaryWrite(responseData);
		}

		/// <summary>
		/// End the response stream
		/// </summary>
		public void ResponseEnd()
		{
			contextHttp.Response.Flush();
			contextHttp.Response.End();
		}
	}
}
