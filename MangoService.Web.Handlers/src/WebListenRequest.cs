/*
 * Turns a request into a listen request: ClientId from "c", MaxTimestamp from "t", plus the
 * completion callback.
 */
using System;
using System.Web;

namespace MangoService.Web.Handlers
{
	public class WebListenRequest : ListenRequest
	{
		public HttpContext Context { get; set; }

		public WebListenRequest(HttpContext context, AsyncCallback callback)
		{
			Context = context;
			HttpRequest request = context.Request;
			ClientId = request["c"];
			Callback = callback;
			MaxTimestamp = request["t"];
		}
	}
}
