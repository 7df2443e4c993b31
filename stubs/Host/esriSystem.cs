// Stand-in for the host's system types: a plain replacement so the project's code runs; not the real product.
using System.Collections.Generic;
using System.Xml;

namespace ESRI.ArcGIS.esriSystem
{
	/// <summary>
	/// The host's IArray also has Insert, Remove and RemoveAll; this stub has only Count,
	/// get_Element and Add.
	/// </summary>
	public interface IArray
	{
		int Count { get; }
		object get_Element(int index);
		void Add(object element);
	}

	public class ArrayClass : IArray
	{
		private List<object> elements = new List<object>();

		public int Count
		{
			get { return elements.Count; }
		}

		public object get_Element(int index)
		{
			return elements[index];
		}

		public void Add(object element)
		{
			elements.Add(element);
		}
	}

	public interface IName
	{
	}

	public interface IClone
	{
		IClone Clone();
	}

	public class UID
	{
	}

	public interface ITrackCancel
	{
	}

	public interface IPropertySet
	{
	}

	public interface IXmlPropertySet2
	{
		void SetXml(string xml);
		string GetXml(string path);
	}

	public class XmlPropertySet : IPropertySet, IXmlPropertySet2
	{
		private XmlDocument document = new XmlDocument();

		public void SetXml(string xml)
		{
			document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(xml);
		}

		public string GetXml(string path)
		{
			XmlNode node = document.SelectSingleNode(path);
			return node == null ? null : node.OuterXml;
		}
	}

	public class XmlPropertySetClass : XmlPropertySet
	{
	}
}
