/*
 * Loads a publisher configuration file once and, on each call, creates new instances of the
 * publish helper, the dataset factory or the source publishers it names.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ESRI.ArcGIS.GpMetadataFunctions.MDPublisher
{
	/// <summary>
	/// Reads a publisher file, e.g.
	/// &lt;publisher helper="ESRI.ArcGIS.GpMetadataFunctions.IMS.IMSMetadataPublishHelper"
	/// factory="ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.MetadataDatasetFactory"&gt;
	/// &lt;source class="ESRI.ArcGIS.GpMetadataFunctions.MDPublisher.MetadataFilePublisher"/&gt;&lt;/publisher&gt;,
	/// and creates each class it names. A missing file or an unknown class throws.
	/// </summary>
	public class Publisher
	{
		private XmlElement root;

		public Publisher(string publisherFile)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(publisherFile);
			root = doc.DocumentElement;
		}

		public IMetadataPublishHelper GetPublishHelper()
		{
			return (IMetadataPublishHelper)Create(root.GetAttribute("helper"));
		}

		public IMetadataPublisher[] GetPublishers()
		{
			List<IMetadataPublisher> publishers = new List<IMetadataPublisher>();
			// Only direct source children of the root count, and the publishers keep the file's
			// order.
			foreach (XmlElement source in root.SelectNodes("source"))
			{
				publishers.Add((IMetadataPublisher)Create(source.GetAttribute("class")));
			}
			return publishers.ToArray();
		}

		public IMetadataDatasetFactory GetMetadataDatasetFactory()
		{
			return (IMetadataDatasetFactory)Create(root.GetAttribute("factory"));
		}

		private static object Create(string className)
		{
			// Without an assembly part, Type.GetType searches only the calling assembly and
			// mscorlib, so classes from other assemblies need assembly-qualified names. The class
			// also needs a public parameterless constructor, and a class of the wrong kind makes
			// the caller's cast throw InvalidCastException.
			Type type = Type.GetType(className);
			if (type == null)
			{
				throw new Exception("Unknown class in the publisher file: " + className);
			}
			return Activator.CreateInstance(type);
		}
	}
}
