/*
 * Holds the fields of one metadata record for publishing, with defaults "Unknown" for the name,
 * "unknown" for the content type, zeros for the envelope and empty strings for the service URL,
 * service name and online link. Most members are plain get/set properties. IsService, HasEnvelope
 * and HasThumbnail are computed from those fields, and the IMS helper uses them to decide which
 * attributes and elements to write.
 */
namespace ESRI.ArcGIS.GpMetadataFunctions.MDPublisher
{
	public class MetadataDataset : IMetadataDataset
	{
		private const string CONTENT_TYPE_UNKNOWN = "unknown";
		private const string NAME_UNKNOWN = "Unknown";

		private string name = NAME_UNKNOWN;
		private string docUUID;
		private string parentUUID;
		private string content = CONTENT_TYPE_UNKNOWN;
		/// <summary>
		/// The zero defaults matter: while all four stay at 0.0, HasEnvelope is false and the IMS
		/// request uses its fallback box.
		/// </summary>
		private double minx = 0.0;
		private double maxx = 0.0;
		private double miny = 0.0;
		private double maxy = 0.0;
		private string serviceURL = "";
		private string serviceName = "";
		private string onlink = "";
		private string document;
		private bool isPrivate = false;
		private string serviceType;
		private bool isFolder = false;
        
		private IMetadataFetchThumbnail fetchThumbnail = null;
		private IMetadataPublisherSource source = null;
		

		public string Name
		{
			get { return name; }
			set { name = value;	}
		}
		public double MinX
		{
			get { return minx; }
			set { minx = value; }
		}
		public double MaxX
		{
			get { return maxx; }
			set { maxx = value;	}
		}
		public double MinY
		{
			get { return miny; }
			set { miny = value; }
		}
		public double MaxY
		{
			get { return maxy; }
			set { maxy = value;	}
		}
		public string Document
		{
			get { return document; }
			set { document = value;	}
		}
		
		public string DocUUID
		{
			get { return docUUID; }
			set { docUUID = value; }
		}
		public bool IsPrivate
		{
			get { return isPrivate; }
			set { isPrivate = value;}
		}
		public string ParentDocUUID
		{
			get { return parentUUID; }
			set { parentUUID = value; }
		}
		public string ContentType
		{
			get { return content; }
			set { content = value; }
		}
		public string ServiceType
		{
			get { return serviceType;}
			set { serviceType = value;}
		}
		public string ServiceName
		{
			get { return serviceName; }
			set { serviceName = value; }
		}
		public string ServiceURL
		{
			get { return serviceURL; }
			set { serviceURL = value; }
		}
		public bool IsService
		{
			get {
				// All three strings must be non-empty; e.g. with type and URL set but an empty
				// service name the result is false, and no service attributes are written.
				return serviceType!=null && 0<serviceType.Length &&
					serviceName!=null && 0<serviceName.Length &&
					serviceURL!=null && 0<serviceURL.Length;
				
			}
		}
		public string OnlineLink
		{
			get { return onlink; }
			set { onlink = value; }
		}
		public bool IsFolder
		{
			get { return isFolder; }
			set { isFolder= value;}
		}

		public bool HasEnvelope
		{
			// One non-zero coordinate is enough; a real envelope of exactly (0,0,0,0) cannot be
			// told apart from no envelope.
			get { return 0.0 != minx ||
					0.0 != maxx ||
					0.0 != miny ||
					0.0 != maxy;
			}
		}

		public bool IsValid
		{
			get {
				// Always true, whatever the field values.
				return true;
			}
		}
		public bool HasThumbnail
		{
			// True whenever a fetcher is set, regardless of whether it can produce any thumbnail
			// content.
			get {return !(null==fetchThumbnail);}
		}
		public IMetadataFetchThumbnail FetchThumbnail
		{
			get { return fetchThumbnail; }
			set { fetchThumbnail = value; }
		}
		public IMetadataPublisherSource Source
		{
			get {return source;}
			set {source = value;}
		}
	}
}
