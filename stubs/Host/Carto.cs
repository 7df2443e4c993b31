// Stand-in for the host's mapping types: a plain replacement so the project's code runs; not the real product.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Carto
{
	public interface IDataLayer
	{
		IName DataSourceName { get; }
	}

	public interface ICartoItemInfoHelper
	{
		void UpdateDocumentInfo(string path, IPropertySet metadata);
	}
}
