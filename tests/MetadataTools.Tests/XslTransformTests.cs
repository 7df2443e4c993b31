/*
 * Covers the XSLTransform tool and the XsltExtFunctions it exposes to stylesheets under the esri
 * namespace. Tool runs pass, by position, the source, the stylesheet, the output and a value for
 * the stylesheet's gpparam parameter. The remaining tests call the extension functions directly to
 * pin title casing, the messages for null arguments, resource lookup and the search for a
 * stylesheet named inside another stylesheet.
 */
using System.IO;
using System.Xml;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.GpMetadataFunctions;
using Xunit;

namespace MetadataTools.Tests
{
	public class XslTransformTests
	{
		const string Metadata = "<metadata><idinfo><title>roads of the county</title></idinfo></metadata>";
		/// <summary>
		/// Copies gpparam into an attribute and title-cases the title through esri:ToPropCase, so
		/// one run checks both the parameter and the extension function.
		/// </summary>
		const string Stylesheet =
			"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:esri='http://www.esri.com/metadata/'>" +
			"<xsl:param name='gpparam'/><xsl:template match='/'>" +
			"<result param='{$gpparam}'><xsl:value-of select='esri:ToPropCase(string(metadata/idinfo/title))'/></result>" +
			"</xsl:template></xsl:stylesheet>";

		[Fact]
		public void TransformsWithParameterAndExtensionFunctionToDefaultOutput()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "roads.xml", Metadata);
			string xslt = ToolRun.Write(dir, "style.xsl", Stylesheet);
			IArray parameters;

			// "#" leaves the output empty, and "v1" becomes $gpparam.
			GPMessagesClass messages = ToolRun.Run("XSLTransform", out parameters, source, xslt, "#", "v1");

			Assert.Equal("", ToolRun.Errors(messages));
			// The default output is the input name plus _xslttransformation.xml beside the input,
			// and it is written back into parameter 2.
			string output = Path.Combine(dir, "roads_xslttransformation.xml");
			Assert.Equal(output, ToolRun.Text(parameters, 2));
			XmlDocument result = new XmlDocument();
			result.Load(output);
			Assert.Equal("v1", result.DocumentElement.GetAttribute("param"));
			Assert.Equal("Roads of the County", result.DocumentElement.InnerText);
		}

		[Fact]
		public void MissingOrInvalidStylesheetIsReported()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "roads.xml", Metadata);
			string xslt = Path.Combine(dir, "missing.xsl");

			GPMessagesClass messages = ToolRun.Run("XSLTransform", source, xslt, Path.Combine(dir, "out.xml"));

			// A missing stylesheet is reported before any output is written.
			Assert.Equal(string.Format(Utils.GetResString("IDS_XSLT_NOT_FOUND"), xslt) + "\n", ToolRun.Errors(messages));
			Assert.False(File.Exists(Path.Combine(dir, "out.xml")));

			xslt = ToolRun.Write(dir, "invalid.xsl", "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
				"<xsl:template match='/'><xsl:unknown/></xsl:template></xsl:stylesheet>");
			messages = ToolRun.Run("XSLTransform", source, xslt, Path.Combine(dir, "out.xml"));

			// The message is compared by prefix with an empty second argument, so only its leading
			// text is pinned.
			Assert.StartsWith(string.Format(Utils.GetResString("IDS_XSLT_LOAD"), xslt, ""), ToolRun.Errors(messages));
			Assert.False(File.Exists(Path.Combine(dir, "out.xml")));
		}

		[Fact]
		public void EmptyRequiredParameterStopsValidateAndExecute()
		{
			string dir = ToolRun.TempDir();
			string xslt = ToolRun.Write(dir, "style.xsl", Stylesheet);
			string output = Path.Combine(dir, "out.xml");

			// "#" leaves the required source empty, so Validate reports an error and Execute is
			// skipped.
			Assert.True(ToolRun.Run("XSLTransform", "#", xslt, output).IsError());

			// Calling Execute directly, without Validate, must still refuse the empty source and
			// write nothing.
			XSLTranslator tool = new XSLTranslator();
			IArray parameters = tool.ParameterInfo;
			((IGPParameter)parameters.get_Element(1)).Value.SetAsText(xslt);
			((IGPParameter)parameters.get_Element(2)).Value.SetAsText(output);
			GPMessagesClass messages = new GPMessagesClass();
			tool.Execute(parameters, null, null, messages);
			Assert.True(messages.IsError());
			Assert.False(File.Exists(output));
		}

		[Fact]
		public void TitleCaseKeepsSmallWordsAndNumberedTokens()
		{
			// The first word is capitalized even when it is a small word, while a later "of",
			// "the" or "and" stays lowercase; #66b and 12 come through unchanged.
			Assert.Equal("The Roads of the County", XsltExtFunctions.ToPropCase("THE ROADS OF THE COUNTY"));
			Assert.Equal("Route #66b and 12 Towns", XsltExtFunctions.ToPropCase("route #66b and 12 towns"));
			Assert.Equal("", XsltExtFunctions.ToPropCase(""));
		}

		[Fact]
		public void NullArgumentsRaiseTheirMessages()
		{
			// Each null argument raises an XsltException with its own resource message, and a null
			// node for ContainsElement gets the message for input that does not exist.
			Assert.Equal(Utils.GetResString("IDS_XSL_PARAM_NULL_DETSTR"), Assert.Throws<XsltException>(() => XsltExtFunctions.HasPrefix(null, "a")).Message);
			Assert.Equal(Utils.GetResString("IDS_XSL_PARAM_NULL_PRESTR"), Assert.Throws<XsltException>(() => XsltExtFunctions.HasPrefix("a", null)).Message);
			Assert.Equal(Utils.GetResString("IDS_XSL_PARAM_NULL_SRCSTR"), Assert.Throws<XsltException>(() => XsltExtFunctions.RemovePrefix(null, "a")).Message);
			Assert.Equal(Utils.GetResString("IDS_XSL_PARAM_NULL_PREFIX"), Assert.Throws<XsltException>(() => XsltExtFunctions.RemovePrefix("a", null)).Message);
			Assert.Equal(Utils.GetResString("IDS_XSL_PARAM_NULL_SUBSTR"), Assert.Throws<XsltException>(() => XsltExtFunctions.ToPropCase(null)).Message);
			Assert.Equal(Utils.GetResString("IDS_XSL_TRANS_NONEXIS_INPUT"), Assert.Throws<XsltException>(() => XsltExtFunctions.ContainsElement(null, "a")).Message);
		}

		[Fact]
		public void ResourceStringsAreLookedUpAndSubstituted()
		{
			Assert.Equal("Keywords", XsltExtFunctions.GetString("Keywords"));
			// An unknown key yields an empty string rather than an exception.
			Assert.Equal("", XsltExtFunctions.GetString("Unknown"));
			XmlDocument doc = new XmlDocument();
			// Because of &amp;lt; in the XML, the text node holds the literal
			// &lt;esri:Abstract&gt;. Such esri placeholders become their resource string, while
			// other text stays as it is.
			doc.LoadXml("<r><a>&amp;lt;esri:Abstract&amp;gt;</a><b>&amp;lt;plain&amp;gt;</b></r>");
			XsltExtFunctions.SubstituteXsltResourceStrings(doc);
			Assert.Equal("Abstract", doc.SelectSingleNode("/r/a").InnerText);
			Assert.Equal("&lt;plain&gt;", doc.SelectSingleNode("/r/b").InnerText);

			doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			// The preserved whitespace nodes before the elements must neither stop the
			// substitution nor alter the other text.
			doc.LoadXml("<r>\n <a>x</a>\n <b>&amp;lt;esri:Abstract&amp;gt;</b></r>");
			XsltExtFunctions.SubstituteXsltResourceStrings(doc);
			Assert.Equal("x", doc.SelectSingleNode("/r/a").InnerText);
			Assert.Equal("Abstract", doc.SelectSingleNode("/r/b").InnerText);
		}

		[Fact]
		public void StylesheetIsFoundBesideTheBaseUriAndThroughTheLookupPath()
		{
			string dir = ToolRun.TempDir();
			string styles = Path.Combine(dir, "my styles");
			Directory.CreateDirectory(styles);
			ToolRun.Write(styles, "title.xsl", "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
				"<xsl:template match='/'><t><xsl:value-of select='idinfo/title'/></t></xsl:template></xsl:stylesheet>");
			// The base URI is the outer stylesheet's own file URI, and its folder name contains a
			// space that AbsoluteUri escapes as %20, so finding title.xsl beside it means
			// resolving an escaped path.
			string beside = ToolRun.Write(styles, "outer.xsl",
				"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:esri='http://www.esri.com/metadata/'>" +
				"<xsl:template match='/'><outer><xsl:copy-of select=\"esri:TranslateXmlFromStyleSheet(metadata/idinfo, 'title.xsl', '" +
				new System.Uri(Path.Combine(styles, "outer.xsl")).AbsoluteUri + "')\"/></outer></xsl:template></xsl:stylesheet>");
			Assert.Equal("", ToolRun.Errors(ToolRun.Run("XSLTransform", ToolRun.Write(dir, "beside.xml", Metadata), beside, Path.Combine(dir, "beside-out.xml"))));
			Assert.Contains("<t>roads of the county</t>", File.ReadAllText(Path.Combine(dir, "beside-out.xml")));

			string lookup = Path.Combine(Utils.GetResourcesInstalldir(), "Stylesheets");
			Directory.CreateDirectory(lookup);
			ToolRun.Write(lookup, "title.xsl", "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
				"<xsl:template match='/'><t><xsl:value-of select='idinfo/title'/></t></xsl:template></xsl:stylesheet>");
			string xslt = ToolRun.Write(dir, "outer.xsl",
				"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:esri='http://www.esri.com/metadata/'>" +
				"<xsl:template match='/'><outer><xsl:copy-of select=\"esri:TranslateXmlFromStyleSheet(metadata/idinfo, 'title.xsl', 'file:///nowhere/')\"/></outer></xsl:template></xsl:stylesheet>");
			string source = ToolRun.Write(dir, "roads.xml", Metadata);

			GPMessagesClass messages = ToolRun.Run("XSLTransform", source, xslt, Path.Combine(dir, "out.xml"));
			// The file is removed right after the run and before any assert, so a failing assert
			// cannot leave it in the shared folder for other tests.
			File.Delete(Path.Combine(lookup, "title.xsl"));

			Assert.Equal("", ToolRun.Errors(messages));
			XmlDocument result = new XmlDocument();
			result.Load(Path.Combine(dir, "out.xml"));
			// copy-of places the inner stylesheet's t element inside outer.
			Assert.Equal("roads of the county", result.SelectSingleNode("/outer/t").InnerText);
		}
	}
}
