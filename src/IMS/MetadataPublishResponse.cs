/*
 * Holds the outcome of one publish attempt (error text, success flag, replaced flag), with
 * HasError true only for a non-null, non-empty error.
 */
namespace ESRI.ArcGIS.GpMetadataFunctions.IMS
{
	public class MetadataPublishResponse :  ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.IMetadataPublishResponse
	{
		private string error;
		private bool isOK;
		private bool isReplaced;

		public MetadataPublishResponse(string error, bool ok, bool replaced)
		{
			this.error = error;
			this.isOK = ok;
			this.isReplaced = replaced;
		}

		public string Error
		{
			get {return error;}
		}
		public bool IsOK
		{
			get {return isOK;}
		}
		public bool IsReplaced
		{
			get {return isReplaced;}
		}

		public bool HasError
		{
			get {return null!=error && 0<error.Length;}
		}
	}
}
