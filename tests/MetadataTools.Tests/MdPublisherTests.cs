/*
 * Drives the metadata publisher against an ImsServer that listens on a loopback port inside the
 * test process. Each test writes a .pub file naming a helper class and a metadata file, then runs
 * the MDPublisher tool through ToolRun. It then checks what the server stored and the
 * PublishedDocID that the tool writes back into the source file. xUnit builds a new instance for
 * each test, so every test gets its own temp folder and a started server, which Dispose stops. The
 * last tests call IMSMetadataPublishHelper directly to check name escaping and how replies are
 * parsed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GpMetadataFunctions;
using ESRI.ArcGIS.GpMetadataFunctions.IMS;
using ESRI.ArcGIS.GpMetadataFunctions.MDPublisher;
using Stubs;
using Xunit;

namespace MetadataTools.Tests
{
	public class MdPublisherTests : IDisposable
	{
		/// <summary>
		/// {0} is the helper class name; Pub fills it in, so an unknown name reaches the tool as a
		/// class it cannot load.
		/// </summary>
		const string Publisher = "<publisher helper='ESRI.ArcGIS.GpMetadataFunctions.IMS.{0}' factory='ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.MetadataDatasetFactory'>" +
			"<source class='ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.MetadataFilePublisher'/></publisher>";
		/// <summary>
		/// {0} is the title. The server reports the bounding values as MinX = west -123.5, MaxX =
		/// east -122.25, MinY = south 37.1 and MaxY = north 38.75.
		/// </summary>
		const string Metadata = "<metadata><idinfo><title>{0}</title><bounding><westbc>-123.5</westbc><eastbc>-122.25</eastbc>" +
			"<southbc>37.1</southbc><northbc>38.75</northbc></bounding></idinfo><Binary><Thumbnail><Data>iVBORw0KGgo=</Data></Thumbnail></Binary></metadata>";

		readonly string dir = ToolRun.TempDir();
		readonly ImsServer server = new ImsServer(FreePort());
		readonly string url;

		public MdPublisherTests()
		{
			server.Start();
			url = "http://127.0.0.1:" + server.Port + "/";
		}

		public void Dispose()
		{
			server.Stop();
		}

		static int FreePort()
		{
			// Port 0 lets the OS pick a free loopback port, which is then released: the server
			// binds it, or it stays unbound to give an address nobody answers on.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string PublishedDocID(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			// The publisher records the server's docid in the source file under this element, so
			// null means the file was not published.
			XmlNode id = doc.SelectSingleNode("/metadata/PublishedDocID");
			return id == null ? null : id.InnerText;
		}

		string Pub(string helper)
		{
			return ToolRun.Write(dir, helper + ".pub", string.Format(Publisher, helper));
		}

		[Fact]
		public void PublishesTheFileAndReplacesItOnTheNextRun()
		{
			string source = ToolRun.Write(dir, "roads.xml", string.Format(Metadata, "Roads"));

			// The arguments are, by position, the source file, the publisher file, the service URL
			// and the service name; zero messages means Validate and Execute both passed without
			// reporting anything.
			Assert.Equal(0, ToolRun.Run("MDPublisher", source, Pub("IMSMetadataPublishHelper"), url, "metadata").Count);

			string docid = PublishedDocID(source);
			StoredDocument stored = server.Documents[docid];
			Assert.Equal("roads.xml", stored.Name);
			Assert.Contains("<title>Roads</title>", stored.Document);
			Assert.Equal(new[] { -123.5, -122.25, 37.1, 38.75 }, new[] { stored.MinX, stored.MaxX, stored.MinY, stored.MaxY });

			File.WriteAllText(source, File.ReadAllText(source).Replace("Roads", "Streets"));
			Assert.Equal(0, ToolRun.Run("MDPublisher", source, Pub("IMSMetadataPublishHelper"), url, "metadata").Count);

			Assert.Equal(docid, PublishedDocID(source));
			// The server holds one document before any publish, as the refusal test shows, so a
			// count of two means the second run replaced its entry under the same docid rather
			// than adding one.
			Assert.Equal(2, server.Documents.Count);
			Assert.Contains("<title>Streets</title>", server.Documents[docid].Document);
		}

		[Fact]
		public void ServerNotListeningGivesTheSendErrorWarning()
		{
			string source = ToolRun.Write(dir, "roads.xml", string.Format(Metadata, "Roads"));

			GPMessagesClass messages = ToolRun.Run("MDPublisher", source, Pub("IMSMetadataPublishHelper"), "http://127.0.0.1:" + FreePort() + "/", "metadata");

			// An unreachable server gives one warning rather than an error, and no docid is
			// written back.
			Assert.False(messages.IsError());
			Assert.Equal(1, messages.Count);
			Assert.StartsWith("IMS: Error sending request", messages.GetMessage(0).Description);
			Assert.Null(PublishedDocID(source));
		}

		[Fact]
		public void MockArcIMSPublishesWithoutAServer()
		{
			string source = ToolRun.Write(dir, "roads.xml", string.Format(Metadata, "Roads"));

			// No URL or service name is given, yet the MockArcIMS helper still assigns a docid.
			Assert.Equal(0, ToolRun.Run("MDPublisher", source, Pub("MockArcIMS")).Count);

			Assert.NotNull(PublishedDocID(source));
		}

		[Fact]
		public void InputWithoutMetadataIsRefused()
		{
			string source = ToolRun.Write(dir, "notes.txt", "not xml");

			GPMessagesClass messages = ToolRun.Run("MDPublisher", source, Pub("IMSMetadataPublishHelper"), url, "metadata");

			Assert.Equal(Utils.GetResString("IDS_NO_VALID_SOURCES") + "\n", ToolRun.Errors(messages));
			// Nothing was sent, so only the document the server starts with remains.
			Assert.Single(server.Documents);
		}

		[Fact]
		public void MissingPublisherFileAndUnknownClassAreErrors()
		{
			string source = ToolRun.Write(dir, "roads.xml", string.Format(Metadata, "Roads"));

			Assert.Contains("none.pub", ToolRun.Errors(ToolRun.Run("MDPublisher", source, Path.Combine(dir, "none.pub"), url)));
			Assert.Contains("NoSuchHelper", ToolRun.Errors(ToolRun.Run("MDPublisher", source, Pub("NoSuchHelper"), url)));
		}

		IMSMetadataPublishHelper Helper(string serviceUrl)
		{
			IMSMetadataPublishHelper helper = new IMSMetadataPublishHelper();
			helper.ServiceURL = serviceUrl;
			helper.ServiceName = "metadata";
			return helper;
		}

		[Fact]
		public void AttributesAreEscapedAndAMissingEnvelopeGetsTheDefault()
		{
			MetadataDataset dataset = new MetadataDataset { Name = "a & <b> \"c\"", DocUUID = "{1}", Document = "<metadata/>" };

			// Calling the helper directly skips both the tool and the .pub file.
			Assert.True(Helper(url).Publish(dataset).IsOK);

			StoredDocument stored = server.Documents["{1}"];
			Assert.Equal("a & <b> \"c\"", stored.Name);
			// A document with no bounding element is stored with the envelope -180, -179, -90,
			// -89.
			Assert.Equal(new[] { -180.0, -179.0, -90.0, -89.0 }, new[] { stored.MinX, stored.MaxX, stored.MinY, stored.MaxY });
		}

		[Fact]
		public void RepliesAreParsed()
		{
			IMSMetadataPublishHelper helper = Helper(url);
			MetadataDataset dataset = new MetadataDataset { Name = "roads", DocUUID = "{1}", Document = "<metadata/>" };

			IMetadataPublishResponse added = helper.Publish(dataset);
			IMetadataPublishResponse replaced = helper.Publish(dataset);
			dataset.DocUUID = null;
			// Publishing the same DocUUID twice gives added and then replaced; with DocUUID null
			// the server rejects the request, and its error text is passed through unchanged.
			IMetadataPublishResponse error = helper.Publish(dataset);

			Assert.True(added.IsOK && !added.IsReplaced && !added.HasError);
			Assert.True(replaced.IsOK && replaced.IsReplaced && !replaced.HasError);
			Assert.False(error.IsOK);
			Assert.Equal("PUT_METADATA needs a docid, a document and an ENVELOPE", error.Error);
			Assert.Equal(server.RootDocId, helper.GetRootDocumentUUID());

			string otherUrl = "http://127.0.0.1:" + FreePort() + "/";
			HttpListener other = new HttpListener();
			other.Prefixes.Add(otherUrl);
			other.Start();
			// A one-shot server reads the whole request and answers with an empty RESPONSE, which
			// the helper reports as the unknown-error resource string.
			Thread answer = new Thread(() =>
			{
				HttpListenerContext context = other.GetContext();
				new StreamReader(context.Request.InputStream).ReadToEnd();
				byte[] reply = Encoding.UTF8.GetBytes("<ARCXML><RESPONSE/></ARCXML>");
				context.Response.OutputStream.Write(reply, 0, reply.Length);
				context.Response.Close();
			});
			answer.Start();
			IMetadataPublishResponse unknown = Helper(otherUrl).Publish(dataset);
			// Join before Close so that the reply is fully written before the listener goes away.
			answer.Join();
			other.Close();

			Assert.False(unknown.IsOK);
			Assert.Equal(Utils.GetResString("IDS_IMS_UNKNOWN_ERROR"), unknown.Error);
		}
	}
}
