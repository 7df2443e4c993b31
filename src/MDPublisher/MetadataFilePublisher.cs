/*
 * Turns metadata files, given as geoprocessing values, into datasets to publish. SetExtract stores
 * the sources and tells whether any has metadata. ExtractDatasets then reads each stored source
 * again, wraps its metadata in a PublishedMetadata and adds the dataset built from it to the
 * caller's list; it reports sources without metadata to ErrorHandler. PublishedMetadata holds the
 * metadata as an XmlDocument and fills the dataset's name, document, id, extent and thumbnail from
 * it. After a successful publish it writes the dataset's id back into the metadata, so the next
 * publish reuses that id.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.GpMetadataFunctions.MDPublisher
{
	/// <summary>
	/// Extracts one dataset from each source value whose file holds metadata (the file itself or
	/// its .xml sidecar, as Utils finds them); any other source goes to the error handler.
	/// </summary>
	public class MetadataFilePublisher : IMetadataPublisher
	{
		/// <summary>
		/// Empty until SetExtract runs, so calling ExtractDatasets first adds nothing.
		/// </summary>
		private object[] sources = new object[0];

		public IMetadataPublishErrors ErrorHandler { get; set; }

		public IMetadataDatasetFactory MetadataDatasetFactory { get; set; }

		private static IMetadata GetMetadata(object source)
		{
			// Sources that are not geoprocessing values, and files whose XML fails to parse, count
			// as having no metadata instead of throwing.
			IGPValue value = source as IGPValue;
			try
			{
				return value == null ? null : Utils.ExtractMetadata(value, true);
			}
			catch (XmlException)
			{
				return null;
			}
		}

		public bool CanExtract(object[] sources)
		{
			// True when at least one source has metadata, false for an empty array; each check
			// reads the source's metadata again.
			return Array.Exists(sources, source => GetMetadata(source) != null);
		}

		public bool SetExtract(object[] sources)
		{
			this.sources = sources;
			return CanExtract(sources);
		}

		public void ExtractDatasets(IList mdDatasets)
		{
			foreach (object source in sources)
			{
				// Null entries are skipped without a report, unlike sources that have no metadata.
				if (source == null)
				{
					continue;
				}
				IMetadata metadata = GetMetadata(source);
				if (metadata == null)
				{
					ErrorHandler.InvalidSource(source);
					continue;
				}
				PublishedMetadata published = new PublishedMetadata(metadata.ToString(), ErrorHandler);
				// The dataset is named after the source's file name, so a source whose text is
				// data/roads.xml publishes as roads.xml.
				mdDatasets.Add(published.CreateDataset(MetadataDatasetFactory, Path.GetFileName(((IGPValue)source).GetAsText())));
			}
		}
	}

	/// <summary>
	/// A metadata file being published: gives its thumbnail, and keeps the published document id
	/// in the file (element PublishedDocID under the root) so that a later publish replaces it.
	/// </summary>
	class PublishedMetadata : FileMetadata, IMetadataPublisherSource, IMetadataFetchThumbnail
	{
		private const string DOC_ID = "PublishedDocID";

		private XmlDocument document = new XmlDocument();
		private IMetadataPublishErrors errorHandler;
		private IMetadataDataset dataset;

		public PublishedMetadata(string filename, IMetadataPublishErrors errorHandler) : base(filename)
		{
			this.errorHandler = errorHandler;
			// With no resolver, external DTDs and entities in the metadata are not fetched while
			// it loads.
			document.XmlResolver = null;
			document.LoadXml(((IXmlPropertySet2)Metadata).GetXml("/"));
		}

		public IMetadataDataset CreateDataset(IMetadataDatasetFactory factory, string name)
		{
			dataset = factory.CreateMetadataDataset();
			dataset.Name = name;
			dataset.Document = document.OuterXml;
			XmlNode docID = document.DocumentElement.SelectSingleNode(DOC_ID);
			// An id saved by an earlier PublishSuccessful is reused; otherwise a new GUID is made
			// in braced upper-case form, {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}.
			dataset.DocUUID = docID != null ? docID.InnerText : Guid.NewGuid().ToString("B").ToUpper();
			// Only a bounding element holding all four edges sets the extent, and the first such
			// element anywhere in the document is used; otherwise the dataset keeps the extent the
			// factory gave it.
			XmlNode bounding = document.SelectSingleNode("//bounding[westbc and eastbc and southbc and northbc]");
			if (bounding != null)
			{
				dataset.MinX = Coordinate(bounding, "westbc");
				dataset.MaxX = Coordinate(bounding, "eastbc");
				dataset.MinY = Coordinate(bounding, "southbc");
				dataset.MaxY = Coordinate(bounding, "northbc");
			}
			if (document.SelectSingleNode("//Thumbnail") != null)
			{
				dataset.FetchThumbnail = this;
			}
			dataset.Source = this;
			return dataset;
		}

		private static double Coordinate(XmlNode bounding, string name)
		{
			// Parsed with the invariant culture, so 12.5 reads the same in any locale; an empty or
			// non-numeric edge throws FormatException.
			return double.Parse(bounding.SelectSingleNode(name).InnerText, CultureInfo.InvariantCulture);
		}

		public void FetchThumbnail(StringBuilder sb)
		{
			// Relies on CreateDataset handing this object out only when a Thumbnail element
			// exists; the text is passed on trimmed.
			sb.Append(document.SelectSingleNode("//Thumbnail").InnerText.Trim());
		}

		public void PublishSuccessful()
		{
			// Must follow CreateDataset, which sets dataset. The id element is appended to the
			// root on the first success and overwritten after that, and the updated XML then
			// replaces Metadata through a new property set.
			XmlNode docID = document.DocumentElement.SelectSingleNode(DOC_ID) ?? document.DocumentElement.AppendChild(document.CreateElement(DOC_ID));
			docID.InnerText = dataset.DocUUID;
			IXmlPropertySet2 xml = new XmlPropertySetClass();
			xml.SetXml(document.OuterXml);
			Metadata = (IPropertySet)xml;
		}

		/// <summary>
		/// An unsuccessful publish stores no id, so the next publish makes a new one.
		/// </summary>
		public void PublishNotSuccessful()
		{
		}

		protected override void WriteError(string message)
		{
			// Every write failure is reported as the one published-id error, and the message text
			// is dropped.
			errorHandler.UnableToWritePublishedDocID();
		}
	}
}
