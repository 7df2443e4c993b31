using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ESRI.ArcGIS.MetadataTranslator;
using ESRI.ArcGIS.MetadataTranslator.IO;
using ESRI.ArcGIS.MetadataTranslator.Schema;

namespace ESRI.ArcGIS.GpMetadataFunctions
{
	/// <summary>
	/// A translator file:
	/// &lt;translator xsltOnly="false" stopOnErrors="Yes" logLevel="info" logFile="run.log"&gt;
	/// &lt;xslt&gt;a.xsl&lt;/xslt&gt;&lt;import&gt;rules.xml&lt;/import&gt;&lt;validator&gt;v.xml&lt;/validator&gt;&lt;template&gt;t.xml&lt;/template&gt;
	/// &lt;/translator&gt;; every attribute and element is optional, import and validator may repeat.
	/// </summary>
	public class Translation
	{
		private string workingPath;
		private List<string> imports = new List<string>();
		private List<string> validators = new List<string>();

		public Translation(string workingPath, string file)
		{
			this.workingPath = workingPath;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(file);
			XmlElement root = doc.DocumentElement;

			XsltOnly = root.GetAttribute("xsltOnly").Trim().ToLowerInvariant() == "true";
			if (root.HasAttribute("stopOnErrors"))
			{
				StopOnErrors = (TranslatorStopOnErrors)Enum.Parse(typeof(TranslatorStopOnErrors), root.GetAttribute("stopOnErrors"), true);
			}
			if (root.HasAttribute("logLevel"))
			{
				LogLevel = root.GetAttribute("logLevel");
			}
			if (root.HasAttribute("logFile"))
			{
				LogFile = Path.Combine(workingPath, root.GetAttribute("logFile"));
			}
			foreach (XmlElement e in root.SelectNodes("*"))
			{
				string text = e.InnerText.Trim();
				switch (e.Name)
				{
					case "xslt": XSLT = text; break;
					case "template": Template = text; break;
					case "import": imports.Add(text); break;
					case "validator": validators.Add(text); break;
				}
			}
		}

		public bool XsltOnly { get; private set; }
		public string XSLT { get; private set; }
		public string Template { get; private set; }
		/// <summary>Under the working path when relative; null when not set.</summary>
		public string LogFile { get; private set; }
		public string LogLevel { get; private set; }
		public TranslatorStopOnErrors StopOnErrors { get; private set; }

		public string[] Validators
		{
			get { return validators.ToArray(); }
		}

		/// <summary>
		/// A rooted path stays; a relative one is taken under the working path when a file is
		/// there, else through Utils.GetAbsolutePath.
		/// </summary>
		public string ExtractUrl(string url)
		{
			if (Path.IsPathRooted(url))
			{
				return url;
			}
			string path = Path.Combine(workingPath, url);
			return File.Exists(path) ? path : Utils.GetAbsolutePath(url);
		}

		public void Import(IModel model, IAssertionErrorHandler errorHandler)
		{
			foreach (string import in imports)
			{
				AssertionXmlReader reader = new AssertionXmlReader(model);
				reader.ErrorHandler = errorHandler;
				using (XmlReader xml = XmlReader.Create(ExtractUrl(import)))
				{
					reader.Read(xml);
				}
			}
		}

		/// <summary>
		/// Runs each validator until the observer stops one.
		/// </summary>
		public void Validate(IModel model, IValidationObserver observer)
		{
			foreach (string validator in validators)
			{
				if (!new Validator(ExtractUrl(validator)).Validate(model, observer))
				{
					return;
				}
			}
		}
	}
}
