/*
 * Serves subscriptions asynchronously: BeginProcessRequest disables caching, wraps the context and
 * callback in a WebListenRequest and hands it to Service.Instance. EndProcessRequest then
 * serializes that request's Response as JSON, wrapping it in a JSONP call when a "cb" parameter is
 * present.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;

namespace MangoService.Web.Handlers
{
	public class SubscribeHandler : IHttpHandler, IHttpAsyncHandler
	{
		public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb,
			object extraData)
		{
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			WebListenRequest request = new WebListenRequest(context, cb);
			request.AsyncState = extraData;
			Service.Instance.AddListenRequest(request);
			return request;
		}

		public void EndProcessRequest(IAsyncResult result)
		{
			WebListenRequest request = result as WebListenRequest;
			// Writes nothing when the result isn't a WebListenRequest or has no Response.
			if (request == null || request.Response == null)
			{
				return;
			}
			request.Context.Response.ContentType = "text/json";

			string json = JsonConvert.SerializeObject(request.Response);
			string callback = request.Context.Request["cb"];
			if (callback != null)
			{
				// Only dotted identifiers pass: "app.onEvent" is accepted, "alert(1)" gets a 400
				// with no body.
				if (!IsCallbackName(callback))
				{
					request.Context.Response.StatusCode = 400;
					request.Context.Response.End();
					return;
				}
				// For example, cb=f gives "f({...});".
				json = String.Format("{0}({1});", callback, json);
			}
			request.Context.Response.Write(json);
			request.Context.Response.End();
		}

		private static bool IsCallbackName(string name)
		{
			return Regex.IsMatch(name, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
		}

		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
            // Synchronous calls are not supported.
            throw new NotSupportedException();
        }
    }
}
