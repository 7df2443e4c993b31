namespace ESRI.ArcGIS.GpMetadataFunctions.MDPublisher
{
	// a simple factory that creates metadata datasets
	public class MetadataDatasetFactory : IMetadataDatasetFactory
	{
		/// <summary>
		/// Each call returns a new dataset with the defaults set in MetadataDataset.
		/// </summary>
		public IMetadataDataset CreateMetadataDataset()
		{
			return new MetadataDataset();
		}
	}
}
