// Stand-in for the host's file data elements: a plain replacement so the project's code runs; not the real product.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesFile
{
	/// <summary>A file path value; an empty value reads as "".</summary>
	public class DEFile : IGPValue, IDataElement, IClone
	{
		private string path = "";

		public string GetAsText()
		{
			return path;
		}

		public void SetAsText(string text)
		{
			path = text ?? "";
		}

		public IClone Clone()
		{
			DEFileClass clone = new DEFileClass();
			clone.SetAsText(path);
			return clone;
		}
	}

	public class DEFileClass : DEFile
	{
	}

	public class DEFileTypeClass : DETypeClass
	{
	}
}
