/*
 * Turns one metadata dataset into an ArcXML PUBLISH_METADATA request, sends it to an IMS service
 * and maps the reply to a MetadataPublishResponse. Publish builds the request in one
 * StringBuilder. It escapes attribute values with xmlEsc and formats coordinates with doub, then
 * hands the text to sendArcXML. On first use, sendArcXML creates one AXL agent from the inherited
 * connection settings and caches it. GetRootDocumentUUID reuses that agent to ask for the root
 * dataset and pulls the docid attribute out of the reply, while MockArcIMS answers every publish
 * with success so the publisher can run without a server.
 */
using System;
using System.Text;

using ESRI.ArcGIS.GISClient;

using ESRI.ArcGIS.GpMetadataFunctions.MDPublisher;

namespace ESRI.ArcGIS.GpMetadataFunctions.IMS
{
	// does the work of publishing
	public class IMSMetadataPublishHelper : AbstractPublishHelper
	{
		private const string IDS_IMS_NULL_RESPONSE = "IDS_IMS_NULL_RESPONSE";
		private const string IDS_IMS_UNKNOWN_ERROR = "IDS_IMS_UNKNOWN_ERROR";

		// some constants
		private const int INIT_BUF_SIZE = 256;
		private const string TRUE = "true";
		private const string FALSE = "false";
		/// <summary>
		/// Closes an attribute value and adds the separating space, so each attribute comes out as
		/// name="value" followed by a space before the next one.
		/// </summary>
		private const string END_ATT = "\" ";
		// for documents w/o envelopes use these defaults
		private const double minx = -180.0;
		private const double maxx = -179.0;
		private const double miny = -90.0;
		private const double maxy = -89.0;
		
		/// <summary>
		/// Created by sendArcXML on its first call and reused for every later request from this
		/// instance; the credentials, URL and service name are copied into it only at creation, so
		/// changing them afterwards does not affect later requests.
		/// </summary>
		private IIMSAxlRequest axlAgent = null;

		// escape attibute values
		private string xmlEsc(string str)
		{
			// The ampersand must be replaced first, otherwise the ampersands introduced by the
			// later replacements would be escaped again, e.g. "<" would end up as "&amp;lt;".
			str = str.Replace("&", "&amp;");
			str = str.Replace(">", "&gt;");
			str = str.Replace("<", "&lt;");
			str = str.Replace("\"", "&quot;");
			return str;
		}
		public override ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.IMetadataPublishResponse Publish(ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.IMetadataDataset mdDataset)
		{
			// avoid a bunch of string contat and just build it
			System.Text.StringBuilder sb = new System.Text.StringBuilder(INIT_BUF_SIZE);
			sb.Append("<ARCXML version=\"1.1\">\n"); 
			sb.Append(" <REQUEST>\n");
			sb.Append("  <PUBLISH_METADATA>\n");
			sb.Append("   <PUT_METADATA ");
			// write a metadata attributes
			sb.Append("index=\"true\" ");
			sb.Append("name=\"").Append(xmlEsc(mdDataset.Name)).Append(END_ATT);
			// A null DocUUID still writes docid with an empty value, whereas the optional
			// attributes below are left out entirely when null or empty.
			sb.Append("docid=\"").Append(xmlEsc(mdDataset.DocUUID ?? "")).Append(END_ATT);
			sb.Append("private=\"").Append(mdDataset.IsPrivate?TRUE:FALSE).Append(END_ATT);
			if (null != mdDataset.ParentDocUUID && 0<mdDataset.ParentDocUUID.Length)
			{
				sb.Append("parentdocid=\"").Append(xmlEsc(mdDataset.ParentDocUUID)).Append(END_ATT);
			}
			if (null != mdDataset.ContentType && 0<mdDataset.ContentType.Length)
			{
				sb.Append("content=\"").Append(xmlEsc(mdDataset.ContentType)).Append(END_ATT);
			}
			// Service attributes are written only when IsService is true, which for
			// MetadataDataset needs type, name and URL all non-empty.
			if (mdDataset.IsService)
			{
				sb.Append("servicetype=\"").Append(xmlEsc(mdDataset.ServiceType)).Append(END_ATT);
				sb.Append("server=\"").Append(xmlEsc(mdDataset.ServiceURL)).Append(END_ATT);
				sb.Append("service=\"").Append(xmlEsc(mdDataset.ServiceName)).Append(END_ATT);
			}
			if (null != mdDataset.OnlineLink && 0<mdDataset.OnlineLink.Length)
			{
				sb.Append("onlink=\"").Append(xmlEsc(mdDataset.OnlineLink)).Append(END_ATT);
			}
			sb.Append("folder=\"").Append(mdDataset.IsFolder?TRUE:FALSE).Append(END_ATT);
			sb.Append(">");
			// write the document inside a comment
			string tmp = mdDataset.Document.Replace("-->", "--&gt;");
			bool hasXml = tmp.StartsWith("<?xml ");
			if (hasXml)
			{
				sb.Append("<!--").Append(tmp).Append("-->");
			}
			else
			{
				// A document that does not start with "<?xml " gets a declaration prepended, so
				// the comment body always begins with one.
				sb.Append("<!--").Append("<?xml version=\"1.0\"?>\n").Append(tmp).Append("-->");
			}
			// write a envelope
			bool hasEnvelope = mdDataset.HasEnvelope;
			// Each coordinate picks the dataset value or the default from the same flag, so
			// without an envelope the box always runs from (-180,-90) to (-179,-89).
			sb.Append("<ENVELOPE ");
			// doub uses the invariant culture, so e.g. -179.5 is written as "-179.5" even where
			// the local culture uses a decimal comma.
			sb.Append("minx=\"").Append(hasEnvelope?doub(mdDataset.MinX):doub(minx)).Append(END_ATT);
			sb.Append("maxx=\"").Append(hasEnvelope?doub(mdDataset.MaxX):doub(maxx)).Append(END_ATT);
			sb.Append("miny=\"").Append(hasEnvelope?doub(mdDataset.MinY):doub(miny)).Append(END_ATT);
			sb.Append("maxy=\"").Append(hasEnvelope?doub(mdDataset.MaxY):doub(maxy)).Append("\"/>");
			// write a thumbnail
			if (mdDataset.HasThumbnail)
			{
				sb.Append("<THUMBNAIL>");
				// The fetcher appends the thumbnail content straight into this builder between the
				// THUMBNAIL tags.
				mdDataset.FetchThumbnail.FetchThumbnail(sb);
				sb.Append("</THUMBNAIL>");
			}
			sb.Append("   </PUT_METADATA>");
			sb.Append("  </PUBLISH_METADATA>\n");
			sb.Append(" </REQUEST>\n");
			sb.Append("</ARCXML>");
			string ret = null;
			try
			{
				ret = sendArcXML(sb.ToString());
			}
			catch (Exception ex)
			{
				// Send failures become a failed response instead of an exception; with the
				// wrapping in sendArcXML the text reads "IMS: Error sending request: " followed by
				// the underlying message.
				return new MetadataPublishResponse("IMS: "+ex.Message,false,false);
			}
			// should not happen, but you never know
			if (null == ret)
			{
                string IMS_NULL_RESPONSE = string.Format(Utils.GetResString(IDS_IMS_NULL_RESPONSE), new object[0]);
				return new MetadataPublishResponse(IMS_NULL_RESPONSE,false,false);
			}
			// parse response - get error or url
			int start = ret.IndexOf("<METADATA_ACTION>");
			if ( 0 <= start && 0 <= ret.IndexOf("</METADATA_ACTION>") )
			{	// means that our request was "OK" 
				// Both tags must be present; 17 is the length of "<METADATA_ACTION>", so a reply
				// containing "<METADATA_ACTION>OK</METADATA_ACTION>" yields "OK".
				start = start + 17; // go to the end of "<METADATA_ACTION>";
				int end = ret.IndexOf("</METADATA_ACTION>");
				string res = ret.Substring(start,end-start);
				// Both are substring tests and "OK" is checked first, so action text containing
				// both words counts as published rather than replaced; any other text is returned
				// trimmed as the error.
				if ( 0 <= res.IndexOf("OK") )
				{ // published
					return new MetadataPublishResponse(null,true,false);
				}
				else if (0 <= res.IndexOf("REPLACED"))
				{ //  replaced extant doc
					return new MetadataPublishResponse(null,true,true);
				}
				else
				{ // other - probably an error
					return new MetadataPublishResponse(res.Trim(),false,false);
				}
			}
			// look for errors
			start = ret.IndexOf("<ERROR>");
			if (0 <= start && 0 <= ret.IndexOf("</ERROR>"))
			{
				start = start + 7; // go to the end of "<ERROR>";
				int end = ret.IndexOf("</ERROR>");
				string res = ret.Substring(start,end-start);
				return new MetadataPublishResponse(res.Trim(),false,false);
			}
			// err its not able to add, index &c.?
            string UNKNOWN_ERROR = string.Format(Utils.GetResString(IDS_IMS_UNKNOWN_ERROR), new object[0]);
			return new MetadataPublishResponse(UNKNOWN_ERROR,false,false);
		}
		
		private string sendArcXML(string request)
		{
			if (null == axlAgent)
			{
				IIMSServiceDescription ims = new IMSServiceNameClass();
				ims.UserName = Username;
				ims.Password = Password;
				ims.URL = ServiceURL;
				ims.Name = ServiceName;
				axlAgent = ims as IIMSAxlRequest;
			}
			string ret;
			
			try
			{
				ret = axlAgent.SendAxlRequest(request, false, null, false, false);
			}
			catch (Exception ex)
			{
				// Rethrows with a prefixed message only, so callers see the text but not the
				// original exception type.
				throw new System.Exception("Error sending request: "+ex.Message);
			}

			return ret;
		}
		
		private string doub(double d)
		{
			return Convert.ToString(d, System.Globalization.CultureInfo.InvariantCulture);
		}

		// returns a docid
		public string GetRootDocumentUUID()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(INIT_BUF_SIZE);
			sb.Append("<ARCXML version=\"1.1\">");
			sb.Append("<REQUEST><GET_METADATA><GET_ROOT_DATASET/></GET_METADATA></REQUEST></ARCXML>");
			// Unlike Publish, exceptions from sending are not caught here and reach the caller.
			string res = sendArcXML(sb.ToString());
			return extractDocID(res);
		}
		
		private string extractDocID(string res)
		{
			// 7 is the length of docid=", so a reply containing docid="abc" yields "abc"; no docid
			// attribute, or a failed substring, returns null.
			int start = res.IndexOf("docid=\"");
			if (0<=start)
			{
				start = start + 7;
				int end = res.IndexOf("\"",start+1);
				string docid;
				try { docid = res.Substring(start,end-start);}
				catch (Exception) {return null;}
				return docid;
			}
			// err its not able ?
			return null;
		}

	}

	// this is a test support class that assumes that everything works OK 
	// this is so that we can debug the publisher without an ArcIMS instance
	public class MockArcIMS : AbstractPublishHelper
	{
		public override ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.IMetadataPublishResponse Publish(ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.IMetadataDataset mdDataset)
		{
			// Ignores the dataset entirely and never contacts a server, always reporting success
			// without replacement.
			ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.IMetadataPublishResponse resp 
				= new MetadataPublishResponse(null,true,false);
			return resp;
		}
	}
}
