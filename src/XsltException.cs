namespace ESRI.ArcGIS.GpMetadataFunctions
{
	/// <summary>
	/// The error the stylesheet extension functions raise; the number tells which argument or step
	/// failed, and the message is what the stylesheet's caller sees.
	/// </summary>
	public class XsltException : System.Xml.Xsl.XsltException
	{
		public XsltException(string message, int number) : base(message)
		{
		}
	}
}
