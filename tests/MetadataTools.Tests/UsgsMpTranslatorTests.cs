/*
 * Runs the USGSMPTranslator tool, which hands a metadata file to the mp.exe parser under
 * Utils.INSTALL_DIR and writes the converted output. The constructor points INSTALL_DIR at the
 * test install folder before every test. Tests that swap in another folder restore the old value
 * in finally, because the field is shared across the whole process. Parameters go by position: 0
 * is the source, 2 the conversion type, 3 the output and 4 the parser error file.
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
	public class UsgsMpTranslatorTests
	{
		const string Metadata = "<metadata><idinfo><citation><citeinfo><title>Roads of Elm County</title></citeinfo></citation></idinfo></metadata>";

		public UsgsMpTranslatorTests()
		{
			Utils.INSTALL_DIR = ToolRun.InstallDir();
		}

		[Fact]
		public void XmlConversionWritesTheInputsValuesToTheDefaultOutput()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "roads.xml", Metadata);
			IArray parameters;

			GPMessagesClass messages = ToolRun.Run("USGSMPTranslator", out parameters, source);

			Assert.Equal("", ToolRun.Errors(messages));
			string output = Path.Combine(dir, "roads_usgsmptranslate.xml");
			// With no output given, Validate fills parameter 3 with the input name plus
			// _usgsmptranslate in the input's folder, using .xml for the default conversion.
			Assert.Equal(output, ToolRun.Text(parameters, 3));
			XmlDocument result = new XmlDocument();
			result.Load(output);
			Assert.Equal("Roads of Elm County", result.SelectSingleNode("/metadata/idinfo/citation/citeinfo/title").InnerText);
		}

		[Fact]
		public void SlowParserIsWaitedFor()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "roads.xml", Metadata);
			string install = ToolRun.TempDir() + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(install + "bin");
			// A shell wrapper waits six seconds and then execs the real parser, so the output
			// exists only if the tool waits for the process to exit.
			string parser = ToolRun.Write(install + "bin", "mp.exe", "#!/bin/sh\nsleep 6\nexec mono '" + ToolRun.InstallDir() + "bin/mp.exe' \"$@\"\n");
			// The script needs its execute bit set before it can be started as a program.
			System.Diagnostics.Process.Start("chmod", "+x " + parser).WaitForExit();
			string kept = Utils.INSTALL_DIR;
			try
			{
				Utils.INSTALL_DIR = install;
				GPMessagesClass messages = ToolRun.Run("USGSMPTranslator", source);
				Assert.Equal("", ToolRun.Errors(messages));
				Assert.Contains("Roads of Elm County", File.ReadAllText(Path.Combine(dir, "roads_usgsmptranslate.xml")));
			}
			finally
			{
				Utils.INSTALL_DIR = kept;
			}
		}

		[Fact]
		public void ValidateNamesTheOutputByConversionAndNoneDisablesIt()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "roads.xml", Metadata);
			// Each pair is a conversion type and its expected extension: text gives .txt and faq
			// gives .html, while the others use their own name.
			string[,] cases = { { "mp_input_html", "html" }, { "mp_input_text", "txt" }, { "mp_input_faq", "html" }, { "mp_input_sgml", "sgml" }, { "mp_input_dif", "dif" } };
			IArray parameters;
			for (int i = 0; i < cases.GetLength(0); i++)
			{
				GPMessagesClass messages = ToolRun.Run("USGSMPTranslator", out parameters, source, "#", cases[i, 0]);
				Assert.Equal("", ToolRun.Errors(messages));
				string output = Path.Combine(dir, "roads_usgsmptranslate." + cases[i, 1]);
				Assert.Equal(output, ToolRun.Text(parameters, 3));
				Assert.Contains("Roads of Elm County", File.ReadAllText(output));
				// html and faq share an extension, so each file is deleted to keep the faq case
				// from passing on the html output.
				File.Delete(output);
			}

			string typed = Path.Combine(dir, "mine.txt");
			ToolRun.Run("USGSMPTranslator", out parameters, source, "#", "mp_input_text", typed);
			// An output the user typed is kept, and the parameter stays enabled.
			Assert.Equal(typed, ToolRun.Text(parameters, 3));
			Assert.True(((IGPParameter)parameters.get_Element(3)).Enabled);

			Assert.Equal("", ToolRun.Errors(ToolRun.Run("USGSMPTranslator", out parameters, source, "#", "mp_input_none")));
			// mp_input_none clears the output and disables it, and the run still reports no
			// errors.
			Assert.Equal("", ToolRun.Text(parameters, 3));
			Assert.False(((IGPParameter)parameters.get_Element(3)).Enabled);
		}

		[Fact]
		public void UnknownConversionIsRefused()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "roads.xml", Metadata);
			string output = Path.Combine(dir, "out.xml");

			GPMessagesClass messages = ToolRun.Run("USGSMPTranslator", source, "#", "mp_input_pdf", output);

			Assert.Equal("Illegal conversion type, found: mp_input_pdf\n", ToolRun.Errors(messages));
			// The illegal conversion type stops the run at Validate, so the named output is never
			// created.
			Assert.False(File.Exists(output));
		}

		[Fact]
		public void ParserFailureReportsItsExitCodeAndItsMessage()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "broken.xml", "not xml");
			// Input that is not XML makes mp exit with code 1, and the tool reports that code as
			// its only error.
			string exitError = string.Format(Utils.GetResString("IDS_MP_EXIT_CODE"), 1) + "\n";

			GPMessagesClass messages = ToolRun.Run("USGSMPTranslator", source);

			Assert.Equal(exitError, ToolRun.Errors(messages));
			// The second-to-last message is a warning carrying the parser's own text.
			IGPMessage warning = messages.GetMessage(messages.Count - 2);
			Assert.Equal(esriGPMessageType.esriGPMessageTypeWarning, warning.Type);
			Assert.NotEqual("", warning.Description.Trim());

			string errors = Path.Combine(dir, "errors.txt");
			messages = ToolRun.Run("USGSMPTranslator", source, "#", "#", "#", errors);

			Assert.Equal(exitError, ToolRun.Errors(messages));
			// With an error file named, the run has only two messages, and the file holds the text
			// that the first run gave as a warning.
			Assert.Equal(2, messages.Count);
			Assert.Equal(File.ReadAllText(errors).Trim(), warning.Description.Trim());
		}

		[Fact]
		public void SidecarMetadataGoesThroughTheIdentityStylesheet()
		{
			string dir = ToolRun.TempDir();
			string data = ToolRun.Write(dir, "roads.shp", "not metadata");
			ToolRun.Write(dir, "roads.shp.xml", Metadata);

			GPMessagesClass messages = ToolRun.Run("USGSMPTranslator", data, "#", "mp_input_text");

			Assert.Equal("", ToolRun.Errors(messages));
			// roads.shp is not metadata, so its roads.shp.xml sidecar is converted, and the first
			// message names translator_source.xml.
			Assert.Contains("title: Roads of Elm County", File.ReadAllText(Path.Combine(dir, "roads_usgsmptranslate.txt")));
			Assert.Contains("translator_source.xml", messages.GetMessage(0).Description);
		}

		[Fact]
		public void InstallFolderWithoutParserIsReported()
		{
			string dir = ToolRun.TempDir();
			string source = ToolRun.Write(dir, "roads.xml", Metadata);
			string install = ToolRun.TempDir() + Path.DirectorySeparatorChar;
			string kept = Utils.INSTALL_DIR;
			try
			{
				Utils.INSTALL_DIR = install;
				GPMessagesClass messages = ToolRun.Run("USGSMPTranslator", source);
				// The empty install folder has no parser, and the message names the install path
				// joined to bin\mp.exe with a backslash.
				Assert.Equal(string.Format(Utils.GetResString("IDS_MP_NOT_FOUND"), install + @"bin\mp.exe") + "\n", ToolRun.Errors(messages));
			}
			finally
			{
				Utils.INSTALL_DIR = kept;
			}
		}
	}
}
