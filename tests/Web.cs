using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using MangoChat;
using MangoService.Web.Handlers;
using Newtonsoft.Json.Linq;

// The service and the chat service are singletons with static events: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MangoTests
{
	/// <summary>
	/// Requests as the site hands them to the handlers: an HttpContext over a query string.
	/// </summary>
	static class Web
	{
		public static HttpContext Context(string query, params HttpCookie[] cookies)
		{
			var context = new HttpContext(new HttpRequest("", "http://localhost/page", query), new HttpResponse(new StringWriter()));
			foreach (var cookie in cookies)
				context.Request.Cookies.Add(new HttpCookie(cookie.Name, cookie.Value));
			return context;
		}

		public static string Output(HttpContext context)
		{
			return context.Response.Output.ToString();
		}

		/// <summary>
		/// One long poll through SubscribeHandler, ended as Mono's System.Web ends it: through the
		/// handler that it hands in as extraData and gets back from AsyncState.
		/// </summary>
		public static void Subscribe(HttpContext context)
		{
			var handler = new SubscribeHandler();
			var done = new ManualResetEventSlim();
			IAsyncResult result = handler.BeginProcessRequest(context, r => done.Set(), handler);
			if (!done.Wait(20000))
				throw new TimeoutException(context.Request.Url.Query);
			Xunit.Assert.Same(handler, result.AsyncState);
			((IHttpAsyncHandler)result.AsyncState).EndProcessRequest(result);
		}

		/// <summary>
		/// Events of a poll answer, less the trial message that may come in any answer.
		/// </summary>
		public static List<JToken> Events(JObject answer)
		{
			return (answer["Events"] ?? new JArray()).Where(e => (string)e["PublisherId"] != "MangoChat").ToList();
		}
	}

	/// <summary>
	/// The server's side of a request to res.axd: keeps the bytes of the answer.
	/// </summary>
	class ResourceRequest : System.Web.Hosting.SimpleWorkerRequest
	{
		public readonly MemoryStream Body = new MemoryStream();
		readonly string _acceptEncoding;

		public ResourceRequest(string query, string acceptEncoding = null)
			: base("/", "/tmp", "res.axd", query, TextWriter.Null)
		{
			_acceptEncoding = acceptEncoding;
		}

		public override string GetKnownRequestHeader(int index)
		{
			return index == HeaderAcceptEncoding ? _acceptEncoding : base.GetKnownRequestHeader(index);
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			Body.Write(data, 0, length);
		}
	}

	/// <summary>
	/// A signed-in user's page: it keeps the cookies the server sets and polls as the widget does,
	/// i=0 and t=0 on a page load, then the next index and the last MTS.
	/// </summary>
	class Browser
	{
		public readonly string UserId;
		public HttpCookie Session, Signature;
		string _mts = "0";
		int _index;

		public Browser(string name)
		{
			UserId = name + "-" + Guid.NewGuid().ToString("N");
			var context = Web.Context("");
			ChatService.StartUserSession(context, new User { UserId = UserId, Username = name });
			Session = context.Response.Cookies["MangoChatSessionCookie"];
			Signature = context.Response.Cookies["MangoChatSessionSignature"];
		}

		public JObject Load()
		{
			_index = 0;
			_mts = "0";
			return Poll();
		}

		public JObject Poll()
		{
			var context = Web.Context("c=" + UserId + "&t=" + _mts + "&i=" + _index++, Session, Signature);
			Web.Subscribe(context);
			if (context.Response.Cookies.AllKeys.Contains(Session.Name))
			{
				Session = context.Response.Cookies[Session.Name];
				Signature = context.Response.Cookies[Signature.Name];
			}
			var answer = JObject.Parse(Web.Output(context));
			_mts = (string)answer["MTS"] ?? _mts;
			return answer;
		}

		public void Publish(string channel, string tag, string data)
		{
			new PublishHandler().ProcessRequest(Web.Context("c=" + channel + "&p=" + UserId + "&t=" + tag
				+ "&s=MangoChatService&d=" + HttpUtility.UrlEncode(data)));
		}
	}
}
