// Stand-in for the host's translator engine assertion reader: a plain replacement so the project's code runs; not the real product.
using System.Xml;
using ESRI.ArcGIS.MetadataTranslator.Model;

namespace ESRI.ArcGIS.MetadataTranslator.IO
{
	public interface IAssertionErrorHandler
	{
		void Error(string message);
	}

	/// <summary>
	/// Writes each error to the log; with throwOnError it also ends the reading.
	/// </summary>
	public class AssertionErrorHandlerLog : IAssertionErrorHandler
	{
		private ILog log;
		private bool throwOnError;

		public AssertionErrorHandlerLog(ILog log, bool throwOnError)
		{
			this.log = log;
			this.throwOnError = throwOnError;
		}

		public void Error(string message)
		{
			log.Error("Assertion error: " + message);
			if (throwOnError)
			{
				throw new XmlException(message);
			}
		}
	}

	/// <summary>
	/// Remembers that an error came; with throwOnError it also ends the reading.
	/// </summary>
	public class AssertionReaderErrors : IAssertionErrorHandler
	{
		private bool throwOnError;

		public AssertionReaderErrors(bool throwOnError)
		{
			this.throwOnError = throwOnError;
		}

		public bool HasErrors { get; private set; }

		public void Error(string message)
		{
			HasErrors = true;
			if (throwOnError)
			{
				throw new XmlException(message);
			}
		}
	}

	public class AssertionErrorHandlerTee : IAssertionErrorHandler
	{
		private IAssertionErrorHandler first;
		private IAssertionErrorHandler second;

		public AssertionErrorHandlerTee(IAssertionErrorHandler first, IAssertionErrorHandler second)
		{
			this.first = first;
			this.second = second;
		}

		public void Error(string message)
		{
			first.Error(message);
			second.Error(message);
		}
	}

	/// <summary>
	/// Reads an assertions document: each child element of the root is a rule
	/// (&lt;rule predicate="a" from="b"/&gt;) or a fact (name = predicate, trimmed text = value; an
	/// empty one asserts nothing). An element holding elements, a rule lacking an attribute and text
	/// outside the facts go to ErrorHandler.
	/// </summary>
	public class AssertionXmlReader
	{
		private IModel model;

		public AssertionXmlReader(IModel model)
		{
			this.model = model;
		}

		public IAssertionErrorHandler ErrorHandler { get; set; }

		public void Read(XmlReader reader)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(reader);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null)
				{
					if ((node is XmlText || node is XmlCDataSection) && 0 < node.Value.Trim().Length)
					{
						ErrorHandler.Error("text outside a fact: " + node.Value.Trim());
					}
				}
				else if (e.SelectSingleNode("*") != null)
				{
					ErrorHandler.Error("<" + e.Name + "> holds elements; a fact holds only text");
				}
				else if (e.NamespaceURI.Length == 0 && e.LocalName == "rule")
				{
					TypeDef predicate = TypeDef.Parse(e.GetAttribute("predicate"), e);
					TypeDef from = TypeDef.Parse(e.GetAttribute("from"), e);
					if (predicate == null || from == null)
					{
						ErrorHandler.Error("a rule needs a predicate and a from attribute, each a name or prefix:name: " + e.OuterXml);
					}
					else
					{
						model.AddRule(new Rule(predicate, from));
					}
				}
				else if (0 < e.InnerText.Trim().Length)
				{
					model.Assert(new TypeDef(e.NamespaceURI, e.LocalName), e.InnerText.Trim());
				}
			}
		}
	}
}
