/*
 * Checks two handlers from the outside: SubscribeHandler's JSON or callback answer, and
 * ChatResourceHandler serving embedded files. Poll tests go through Browser and Web. Resource
 * tests run the handler on a ResourceRequest worker whose Body keeps the raw bytes, and compare
 * them with the files under the project's Resources folder or with manifest resources. The bundle
 * is fetched twice with the same version, once plain and once with gzip accepted, so the two
 * answers can be compared.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web;
using MangoChat;
using MangoService;
using Newtonsoft.Json;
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
			// The event goes straight into the service rather than through PublishHandler, and
			// bob's first load still returns it together with a Contacts list.
			Service.Instance.PublishMessage(new Event { Channel = "Incoming-" + bob.UserId, Tag = "CHT", ExtraInfo = "hello" });
			var answer = bob.Load();
			Assert.Equal("hello", (string)Web.Events(answer).Single()["ExtraInfo"]);
			Assert.NotNull(answer["Contacts"]);
		}

		[Fact]
		public void SubscribeWrapsTheAnswerInADottedCallbackOnly()
		{
			var bob = new Browser("bob");
			// cb names a function to wrap the JSON in; a dotted name is accepted.
			var context = Web.Context("c=" + bob.UserId + "&t=0&i=0&cb=app.onEvents", bob.Session, bob.Signature);
			Web.Subscribe(context);
			Assert.StartsWith("app.onEvents({", Web.Output(context));
			Assert.EndsWith("});", Web.Output(context));

			// A value with parentheses is refused with status 400 and an empty body.
			context = Web.Context("c=" + bob.UserId + "&t=0&i=0&cb=alert(1)", bob.Session, bob.Signature);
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
			// Service comes from the s parameter, and d is passed through unchanged as ExtraInfo.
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
			// Resolves a file under MangoChat/Resources by climbing four levels up from the test
			// binaries' directory.
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../MangoChat/Resources", path);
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

		[Fact]
		public void BundleIsConfigTemplatesAndTheScriptsInOrderGzippedWhenAsked()
		{
			string[] scripts = { "jquery-1.7.1.min.js", "jquery-ui-1.8.17.custom.min.js", "jquery.cookie.js",
				"jquery.dateFormat-1.0.js", "jquery.json-2.3.min.js", "jquery.tmpl.js", "jquery.emoticons.js",
				"soundmanager2.js", "mangochatclient.js", "mangochatui.js", "mangoclient.js" };
			string version = Guid.NewGuid().ToString();
			// A request with v and no r is expected to return the script bundle as JavaScript.
			string text = Encoding.UTF8.GetString(Serve(new ResourceRequest("v=" + version), "application/x-javascript"));

			string config = "\nvar MangoChatConfig = " + JsonConvert.SerializeObject(ChatService.ChatConfig) + ";\n";
			// The bundle begins with the serialized chat config as a MangoChatConfig variable,
			// then a MangoChatTemplates object whose first key is contacts.
			Assert.StartsWith(config + "\nvar MangoChatTemplates = {\"contacts\":", text);
			// It ends with the listed scripts read from the assembly's manifest resources and
			// joined with no separator, in exactly the array's order.
			Assert.EndsWith(string.Concat(scripts.Select(name => new StreamReader(typeof(ChatService).Assembly
				.GetManifestResourceStream("MangoChat.Resources.Scripts." + name)).ReadToEnd())), text);

			// The second request accepts gzip; decompressing its body must give the same text as
			// the plain answer.
			var gzip = new GZipStream(new MemoryStream(Serve(new ResourceRequest("v=" + version, "gzip, deflate"), "application/x-javascript")), CompressionMode.Decompress);
			Assert.Equal(text, new StreamReader(gzip).ReadToEnd());
		}
	}
}
