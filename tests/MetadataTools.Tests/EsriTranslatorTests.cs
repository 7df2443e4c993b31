/*
 * Runs the ESRITranslator tool on a small metadata record in a temporary folder and checks its
 * messages and output files. Setup writes every input into that folder: the source, a stylesheet
 * that turns the source into assertions, an import of rules, a validator that requires title, a
 * template and a translator file that names them all. Each test changes one of these pieces (the
 * rules, the stylesheet, the translator path or stopOnErrors) and compares the error and warning
 * text and the written XML with what that change must give.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.GpMetadataFunctions;
using Xunit;

namespace MetadataTools.Tests
{
	public class EsriTranslatorTests
	{
		/// <summary>
		/// Title "Roads" and abstract "County roads." are the values the tests later expect in the
		/// outputs.
		/// </summary>
		const string Metadata = "<metadata><idinfo><title>Roads</title><abstract>County roads.</abstract></idinfo></metadata>";
		/// <summary>
		/// The stylesheet yields title and summary facts, but the template asks for heading and
		/// abstract, so only the imported rules connect the two sets of names.
		/// </summary>
		const string ToAssertions =
			"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'>" +
			"<assertions><title><xsl:value-of select='metadata/idinfo/title'/></title><summary><xsl:value-of select='metadata/idinfo/abstract'/></summary></assertions>" +
			"</xsl:template></xsl:stylesheet>";
		/// <summary>
		/// The name element is filled from heading and the abstract element from abstract, and
		/// abstract is marked required; a goal element with no value is left out of the output.
		/// </summary>
		const string Template = "<record><name goal='heading'/><abstract goal='abstract' required='true'/></record>";

		/// <summary>A folder with the source, the stylesheet, the import (rules), the validator, the template and a translator file.</summary>
		static string Setup(string stopOnErrors, string rules, string xslt = ToAssertions)
		{
			string dir = ToolRun.TempDir();
			ToolRun.Write(dir, "roads.xml", Metadata);
			ToolRun.Write(dir, "to-assertions.xsl", xslt);
			ToolRun.Write(dir, "rules.xml", "<assertions>" + rules + "</assertions>");
			ToolRun.Write(dir, "required.xml", "<validator><required predicate='title'/></validator>");
			ToolRun.Write(dir, "template.xml", Template);
			// The translator file names its inputs by relative file name, all written into the
			// same folder; the stopOnErrors value passed in decides whether a generator failure is
			// an error or a warning.
			ToolRun.Write(dir, "translator.xml", "<translator stopOnErrors='" + stopOnErrors + "' logLevel='info'><xslt>to-assertions.xsl</xslt>" +
				"<import>rules.xml</import><validator>required.xml</validator><template>template.xml</template></translator>");
			return dir;
		}

		/// <summary>
		/// With both rules every template goal gets a value: heading from title ("Roads") and
		/// abstract from summary ("County roads.").
		/// </summary>
		const string Rules = "<rule predicate='heading' from='title'/><rule predicate='abstract' from='summary'/>";

		[Fact]
		public void XsltOnlyWritesTheStylesheetOutput()
		{
			string dir = Setup("Yes", Rules);
			// With xsltOnly the output is the stylesheet's assertions document itself, which is
			// why the checks read /assertions rather than /record.
			string translator = ToolRun.Write(dir, "xslt-only.xml", "<translator xsltOnly='true'><xslt>to-assertions.xsl</xslt></translator>");
			string output = Path.Combine(dir, "out.xml");

			GPMessagesClass messages = ToolRun.Run("ESRITranslator", Path.Combine(dir, "roads.xml"), translator, output);

			Assert.Equal("", ToolRun.Errors(messages));
			XmlDocument result = new XmlDocument();
			result.Load(output);
			Assert.Equal("Roads", result.SelectSingleNode("/assertions/title").InnerText);
			Assert.Equal("County roads.", result.SelectSingleNode("/assertions/summary").InnerText);
		}

		[Fact]
		public void FullModeFillsTheTemplateThroughImportedRulesAndAppendsToTheDefaultLog()
		{
			string dir = Setup("Yes", Rules);
			string source = Path.Combine(dir, "roads.xml"), translator = Path.Combine(dir, "translator.xml");
			IArray parameters;

			// With no output arguments the tool fills in parameters 2 and 3 from the source,
			// giving roads_esritranslate.xml and roads_esritranslate.log. The second run on the
			// same files checks that the log is appended to: two runs must leave two "Starting
			// translation" lines.
			GPMessagesClass messages = ToolRun.Run("ESRITranslator", out parameters, source, translator);
			ToolRun.Run("ESRITranslator", source, translator);

			Assert.Equal("", ToolRun.Errors(messages));
			Assert.Equal(Path.Combine(dir, "roads_esritranslate.xml"), ToolRun.Text(parameters, 2));
			Assert.Equal(Path.Combine(dir, "roads_esritranslate.log"), ToolRun.Text(parameters, 3));
			XmlDocument result = new XmlDocument();
			result.Load(ToolRun.Text(parameters, 2));
			Assert.Equal("Roads", result.SelectSingleNode("/record/name").InnerText);
			Assert.Equal("County roads.", result.SelectSingleNode("/record/abstract").InnerText);
			Assert.Equal(2, Regex.Matches(File.ReadAllText(ToolRun.Text(parameters, 3)), "Starting translation").Count);
		}

		[Fact]
		public void MissingTranslatorFileIsReported()
		{
			string dir = Setup("Yes", Rules);
			string translator = Path.Combine(dir, "missing.xml");

			GPMessagesClass messages = ToolRun.Run("ESRITranslator", Path.Combine(dir, "roads.xml"), translator);

			// The expected error is the resource text, ": ", the missing path and a line end.
			Assert.Equal(Utils.GetResString("IDS_TRANSLATOR_NOT_FOUND") + ": " + translator + "\n", ToolRun.Errors(messages));
		}

		[Fact]
		public void MissingRequiredPredicateStopsUnderStopOnErrorsYes()
		{
			// Renaming the title element leaves the title predicate without a value, so the
			// validator's required title fails and, under Yes, no output file is written.
			string dir = Setup("Yes", Rules, ToAssertions.Replace("<title>", "<other>").Replace("</title>", "</other>"));

			GPMessagesClass messages = ToolRun.Run("ESRITranslator", Path.Combine(dir, "roads.xml"), Path.Combine(dir, "translator.xml"));

			Assert.Equal(Utils.GetResString("IDS_VALIDATION_FAILED") + "\n", ToolRun.Errors(messages));
			Assert.False(File.Exists(Path.Combine(dir, "roads_esritranslate.xml")));
		}

		[Fact]
		public void MalformedAssertionStopsWithModelCreateError()
		{
			// Putting an element inside the title fact makes the assertion reader report an error,
			// which is expected as IDS_MODEL_CREATE_ERROR formatted with an empty string.
			string dir = Setup("Yes", Rules, ToAssertions.Replace("<xsl:value-of select='metadata/idinfo/title'/>", "<b>x</b>"));

			GPMessagesClass messages = ToolRun.Run("ESRITranslator", Path.Combine(dir, "roads.xml"), Path.Combine(dir, "translator.xml"));

			Assert.Equal(string.Format(Utils.GetResString("IDS_MODEL_CREATE_ERROR"), "") + "\n", ToolRun.Errors(messages));
			Assert.False(File.Exists(Path.Combine(dir, "roads_esritranslate.xml")));
		}

		[Fact]
		public void GeneratorErrorsAreAWarningUnderStopOnErrorsNoAndAnErrorUnderYes()
		{
			// No rule gives "abstract", so the template's required goal fails.
			string rules = "<rule predicate='heading' from='title'/>";
			// Under "No" the missing required abstract gives a warning rather than an error, and
			// the output is still written with name "Roads" and no abstract element.
			string dir = Setup("No", rules);

			GPMessagesClass messages = ToolRun.Run("ESRITranslator", Path.Combine(dir, "roads.xml"), Path.Combine(dir, "translator.xml"));

			Assert.Equal("", ToolRun.Errors(messages));
			Assert.Contains("Generator had errors.", Warnings(messages));
			XmlDocument result = new XmlDocument();
			result.Load(Path.Combine(dir, "roads_esritranslate.xml"));
			Assert.Equal("Roads", result.SelectSingleNode("/record/name").InnerText);
			Assert.Null(result.SelectSingleNode("/record/abstract"));

			// The same rules under "Yes" turn the same message into the run's only error.
			dir = Setup("Yes", rules);
			Assert.Equal("Generator had errors.\n", ToolRun.Errors(ToolRun.Run("ESRITranslator", Path.Combine(dir, "roads.xml"), Path.Combine(dir, "translator.xml"))));
		}

		/// <summary>
		/// Joins the descriptions of the warning-type messages, each followed by a line end, so
		/// that a test can search them with Contains.
		/// </summary>
		static string Warnings(GPMessagesClass messages)
		{
			string warnings = "";
			for (int i = 0; i < messages.Count; i++)
			{
				if (messages.GetMessage(i).Type == esriGPMessageType.esriGPMessageTypeWarning)
				{
					warnings += messages.GetMessage(i).Description + "\n";
				}
			}
			return warnings;
		}
	}
}
