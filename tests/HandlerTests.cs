using System;
using System.IO;
using System.Linq;
using System.Web;
using MangoChat;
using MangoService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MangoTests
{
	public class HandlerTests
	{
		[Fact]
		public void SubscribeWritesTheEventsOfTheUsersChannelsAsJson()
		{
			var bob = new Browser("bob");
			Service.Instance.PublishMessage(new Event { Channel = "Incoming-" + bob.UserId, Tag = "CHT", ExtraInfo = "hello" });
			var answer = bob.Load();
			Assert.Equal("hello", (string)Web.Events(answer).Single()["ExtraInfo"]);
			Assert.NotNull(answer["Contacts"]);
		}

		[Fact]
		public void SubscribeWrapsTheAnswerInADottedCallbackOnly()
		{
			var bob = new Browser("bob");
			var context = Web.Context("c=" + bob.UserId + "&t=0&i=0&cb=app.onEvents", bob.Session);
			Web.Subscribe(context);
			Assert.StartsWith("app.onEvents({", Web.Output(context));
			Assert.EndsWith("});", Web.Output(context));

			context = Web.Context("c=" + bob.UserId + "&t=0&i=0&cb=alert(1)", bob.Session);
			Web.Subscribe(context);
			Assert.Equal(400, context.Response.StatusCode);
			Assert.Equal("", Web.Output(context));
		}

		[Fact]
		public void PublishedEventIsInTheNextPollOfItsChannel()
		{
			var alice = new Browser("alice");
			var bob = new Browser("bob");
			alice.Publish("Incoming-" + bob.UserId, "CHT", "{\"Message\":\"hi\"}");
			var message = Web.Events(bob.Poll()).Single();
			Assert.Equal(alice.UserId, (string)message["PublisherId"]);
			Assert.Equal("Incoming-" + bob.UserId, (string)message["Channel"]);
			Assert.Equal("CHT", (string)message["Tag"]);
			Assert.Equal("MangoChatService", (string)message["Service"]);
			Assert.Equal("{\"Message\":\"hi\"}", (string)message["ExtraInfo"]);
		}

		static byte[] Serve(ResourceRequest worker, string expectedType)
		{
			// Primes the web request factory, so that the handler's update check can create its
			// request outside a hosted application.
			System.Net.WebRequest.Create("http://localhost/");
			var context = new HttpContext(worker);
			HttpContext.Current = context;
			new ChatResourceHandler().ProcessRequest(context);
			Assert.Equal(expectedType, context.Response.ContentType);
			return worker.Body.ToArray();
		}

		static string Source(string path)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../001_MangoChat/Resources", path);
		}

		[Fact]
		public void ResourceHandlerServesEmbeddedFilesByType()
		{
			Assert.Equal(File.ReadAllBytes(Source("Images/status-online.png")),
				Serve(new ResourceRequest("r=MangoChat.Resources.Images.status-online.png"), "image/png"));
			Assert.Equal(File.ReadAllBytes(Source("Style/rtl.css")),
				Serve(new ResourceRequest("r=MangoChat.Resources.Style.rtl.css&t=1"), "text/css"));
			Assert.Equal(File.ReadAllBytes(Source("Sounds/Major.mp3")),
				Serve(new ResourceRequest(new MangoChatConfig().SoundNotificationUrl.Split('?')[1]), "audio/mpeg"));
		}
	}
}
