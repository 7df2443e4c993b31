/*
 * Checks the MetadataImporter tool, which copies a source metadata document onto a target. It
 * writes over an XML file directly, or over the .xml sidecar beside a data file, and refuses an
 * empty target.
 */
using System.IO;
using System.Xml;
using ESRI.ArcGIS.Geodatabase;
using Xunit;

namespace MetadataTools.Tests
{
	public class MetadataImporterTests
	{
		[Fact]
		public void CopiesSourceMetadataOverTarget()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "a.xml", "<metadata><title>A</title><abstract>from a</abstract></metadata>");
			string target = ToolRun.Write(dir, "b.xml", "<metadata><title>B</title></metadata>");

			GPMessagesClass messages = ToolRun.Run("MetadataImporter", source, target);

			Assert.Equal("", ToolRun.Errors(messages));
			XmlDocument result = new XmlDocument();
			result.Load(target);
			// Both the title and the abstract come from the source, so the target's own title B
			// has been replaced.
			Assert.Equal("A", result.SelectSingleNode("/metadata/title").InnerText);
			Assert.Equal("from a", result.SelectSingleNode("/metadata/abstract").InnerText);
		}

		[Fact]
		public void EmptyTargetIsAnErrorAndNothingIsWritten()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "a.xml", "<metadata><title>A</title></metadata>");

			Assert.True(ToolRun.Run("MetadataImporter", source, "").IsError());
			// The folder holds only the source afterwards, so the refused run created no file.
			Assert.Equal(new[] { source }, Directory.GetFiles(dir));
		}

		[Fact]
		public void SidecarMetadataIsUsedForDataFiles()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "a.xml", "<metadata><title>A</title></metadata>");
			string data = ToolRun.Write(dir, "roads.shp", "data");
			string sidecar = ToolRun.Write(dir, "roads.shp.xml", "<metadata><title>B</title></metadata>");

			Assert.Equal("", ToolRun.Errors(ToolRun.Run("MetadataImporter", source, data)));
			// The data file keeps its content, and only roads.shp.xml receives the source
			// metadata.
			Assert.Equal("data", File.ReadAllText(data));
			Assert.Contains("<title>A</title>", File.ReadAllText(sidecar));
		}
	}
}
