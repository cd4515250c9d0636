using System.Web;

namespace MangoService.Web.Handlers
{
	public class PublishHandler : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			// Disables caching so a repeated publish reaches the server.
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			Service.Instance.PublishMessage(new WebEvent(context));
		}

		public bool IsReusable
		{
			get { return true; }
		}
	}
}
