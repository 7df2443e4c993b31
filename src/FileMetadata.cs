/*
 * Wraps a metadata XML file as IMetadata. The constructor loads the file into an XmlPropertySet,
 * the getter returns that set, and the setter stores a new set and writes its XML back to the same
 * file.
 */
using System;
using System.IO;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.GpMetadataFunctions
{
	public class FileMetadata : IMetadata
	{
		private XmlPropertySet propSet;
		private string filename;

		public FileMetadata(string filename)
		{
			this.filename = filename;
			// Read in as XML PropertySet
			System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
			xd.XmlResolver = null;
			xd.Load(filename);
			System.IO.StringWriter sw = new System.IO.StringWriter();
			System.Xml.XmlWriter xw = new System.Xml.XmlTextWriter(sw);
			xd.WriteTo(xw);
			String md = sw.ToString();
			XmlPropertySet xps = new XmlPropertySetClass();
			((IXmlPropertySet2)xps).SetXml(md);
			this.propSet = xps;
		}

		public override string ToString()
		{
			return filename;
		}

		#region IMetadata members
		public IPropertySet Metadata
		{
			get
			{
				return propSet as IPropertySet;
			}
			// Write failures don't propagate; they go to WriteError, which does nothing unless a
			// subclass overrides it. The stored set is replaced before the write, so it changes
			// even if the write fails.
			set
			{
				try
				{
					propSet = (XmlPropertySet)value;
					string s = ((IXmlPropertySet2)propSet).GetXml("/");
					TextWriter fileWriter = new StreamWriter(filename);
					fileWriter.Write(s);
					fileWriter.Close();
				}
				catch (System.Exception e)
				{
					WriteError(e.Message);
				}

			}
		}

		protected virtual void WriteError(string message)
		{
		}

		public void Synchronize(esriMetadataSyncAction action, int interval)
		{
		}
		#endregion
	}
}
