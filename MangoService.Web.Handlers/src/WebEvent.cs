/*
 * Builds an event from the request parameters c, d, p, t and s; the HttpContext is left out of
 * JSON.
 */
using System.Web;
using Newtonsoft.Json;

namespace MangoService.Web.Handlers
{
    public class WebEvent : Event
    {
        [JsonIgnore]
        public HttpContext Context { get; set; }

        public WebEvent(HttpContext context)
        {
            Context = context;
            Channel = context.Request["c"];
            ExtraInfo = context.Request["d"];
            PublisherId = context.Request["p"];
            Tag = context.Request["t"];
            Service = context.Request["s"];
        }
    }
}
