// Stand-in for an IMS metadata server: a plain replacement so the publisher can be run; not the real product.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs
{
	// A metadata document as the server holds it.
	public class StoredDocument
	{
		public StoredDocument(string name, string document, double minX, double maxX, double minY, double maxY)
		{
			Name = name;
			Document = document;
			MinX = minX;
			MaxX = maxX;
			MinY = minY;
			MaxY = maxY;
		}

		public string Name { get; }
		public string Document { get; }
		public double MinX { get; }
		public double MaxX { get; }
		public double MinY { get; }
		public double MaxY { get; }
	}

	// Answers ARCXML requests posted to http://127.0.0.1:<port>/: PUT_METADATA and GET_ROOT_DATASET.
	public class ImsServer
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly Dictionary<string, StoredDocument> documents = new Dictionary<string, StoredDocument>();
		private Thread thread;

		public ImsServer(int port)
		{
			Port = port;
			RootDocId = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
			documents[RootDocId] = new StoredDocument("Root", "<?xml version=\"1.0\"?>\n<metadata/>", -180, 180, -90, 90);
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public int Port { get; }
		public string RootDocId { get; }

		// A snapshot of the stored documents by docid, the root document among them.
		public IReadOnlyDictionary<string, StoredDocument> Documents
		{
			get
			{
				lock (documents)
				{
					return new Dictionary<string, StoredDocument>(documents);
				}
			}
		}

		public void Start()
		{
			listener.Start();
			thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
			thread.Join(5000);
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}
				try
				{
					string request;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					{
						request = reader.ReadToEnd();
					}
					byte[] reply = Encoding.UTF8.GetBytes(Answer(request, context.Request.QueryString["ServiceName"]));
					context.Response.ContentType = "text/xml; charset=utf-8";
					context.Response.ContentLength64 = reply.Length;
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("IMS server: " + ex.Message);
				}
			}
		}

		private string Answer(string request, string service)
		{
			string body;
			try
			{
				body = Handle(request, service);
			}
			catch (Exception ex)
			{
				body = "<ERROR>" + SecurityElement.Escape(ex.Message) + "</ERROR>";
			}
			return "<ARCXML version=\"1.1\"><RESPONSE>" + body + "</RESPONSE></ARCXML>";
		}

		private string Handle(string request, string service)
		{
			// The document travels in a comment (its "-->" sent as "--&gt;"); a parser refuses the "--" it may hold,
			// so comments are cut out before parsing and the first one is the document.
			string document = null;
			StringBuilder rest = new StringBuilder();
			int pos = 0;
			int start;
			while (0 <= (start = request.IndexOf("<!--", pos, StringComparison.Ordinal)))
			{
				int end = request.IndexOf("-->", start + 4, StringComparison.Ordinal);
				if (end < 0)
				{
					throw new FormatException("unterminated comment");
				}
				rest.Append(request, pos, start - pos);
				if (null == document)
				{
					document = request.Substring(start + 4, end - start - 4).Replace("--&gt;", "-->");
				}
				pos = end + 3;
			}
			rest.Append(request, pos, request.Length - pos);
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(rest.ToString());
			XmlElement put = xml.SelectSingleNode("/ARCXML/REQUEST/PUBLISH_METADATA/PUT_METADATA") as XmlElement;
			if (null != put)
			{
				return Put(put, document, service);
			}
			if (null != xml.SelectSingleNode("/ARCXML/REQUEST/GET_METADATA/GET_ROOT_DATASET"))
			{
				return "<METADATA><METADATA_DATASET name=\"Root\" docid=\"" + SecurityElement.Escape(RootDocId) + "\"/></METADATA>";
			}
			throw new FormatException("unsupported request");
		}

		private string Put(XmlElement put, string document, string service)
		{
			string docid = put.GetAttribute("docid");
			XmlElement envelope = put.SelectSingleNode("ENVELOPE") as XmlElement;
			if (0 == docid.Length || null == document || null == envelope)
			{
				throw new FormatException("PUT_METADATA needs a docid, a document and an ENVELOPE");
			}
			StoredDocument stored = new StoredDocument(put.GetAttribute("name"), document,
				Number(envelope, "minx"), Number(envelope, "maxx"), Number(envelope, "miny"), Number(envelope, "maxy"));
			bool replaced;
			lock (documents)
			{
				replaced = documents.ContainsKey(docid);
				documents[docid] = stored;
			}
			string action = replaced ? "REPLACED" : "OK";
			Console.WriteLine("{0} docid={1} name={2} service={3} envelope minx={4} maxx={5} miny={6} maxy={7}\n{8}",
				action, docid, stored.Name, service, stored.MinX.ToString(CultureInfo.InvariantCulture),
				stored.MaxX.ToString(CultureInfo.InvariantCulture), stored.MinY.ToString(CultureInfo.InvariantCulture),
				stored.MaxY.ToString(CultureInfo.InvariantCulture), document);
			return "<METADATA_ACTION>" + action + "</METADATA_ACTION>";
		}

		private static double Number(XmlElement element, string name)
		{
			double value;
			if (!double.TryParse(element.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				throw new FormatException("ENVELOPE " + name + " is not a number");
			}
			return value;
		}
	}
}
