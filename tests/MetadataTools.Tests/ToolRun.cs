/*
 * Gives every test one way to run a tool by name and inspect the outcome, plus file and folder
 * helpers. The messages from Run hold the result of Validate followed by whatever Execute adds.
 * Errors turns the error messages into a single text that the tests compare whole.
 */
using System;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.GpMetadataFunctions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MetadataTools.Tests
{
	/// <summary>Runs a tool as the example program does: factory, values by text, Validate, Execute.</summary>
	static class ToolRun
	{
		public static GPMessagesClass Run(string toolName, params string[] values)
		{
			IArray parameters;
			return Run(toolName, out parameters, values);
		}

		public static GPMessagesClass Run(string toolName, out IArray parameters, params string[] values)
		{
			IGPFunction tool = new MetadataToolsFactory().GetFunction(toolName);
			parameters = tool.ParameterInfo;
			for (int i = 0; i < values.Length; i++)
			{
				// "#" leaves that parameter as the tool created it, so a later position can be set
				// without touching the earlier ones.
				if (values[i] == "#")
				{
					continue;
				}
				IGPParameterEdit parameter = (IGPParameterEdit)parameters.get_Element(i);
				// A parameter with no value gets one made from its data type; an existing value is
				// overwritten in place.
				if (parameter.Value == null)
				{
					parameter.Value = parameter.DataType.CreateValue(values[i]);
				}
				else
				{
					parameter.Value.SetAsText(values[i]);
				}
			}
			GPMessagesClass messages = new GPMessagesClass();
			messages.Add((IGPMessage)tool.Validate(parameters, true, null));
			// Execute runs only after a Validate with no errors, so a validation error stops the
			// run before any file is written.
			if (!messages.IsError())
			{
				tool.Execute(parameters, null, null, messages);
			}
			return messages;
		}

		public static string Text(IArray parameters, int index)
		{
			return ((IGPParameter)parameters.get_Element(index)).Value.GetAsText();
		}

		public static string TempDir()
		{
			// A fresh folder named by a GUID under the temp path keeps each test's files apart.
			string dir = Path.Combine(Path.GetTempPath(), "mdtools-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string Write(string dir, string name, string content)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, content);
			return path;
		}

		/// <summary>The stand-in install folder, stubs/install/ of this checkout.</summary>
		public static string InstallDir()
		{
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			// Walks up from the test binaries until a folder contains stubs/install; the trailing
			// separator lets callers append paths such as bin/mp.exe.
			while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "install")))
			{
				dir = dir.Parent;
			}
			return Path.Combine(dir.FullName, "stubs", "install") + Path.DirectorySeparatorChar;
		}

		public static string Errors(GPMessagesClass messages)
		{
			string errors = "";
			for (int i = 0; i < messages.Count; i++)
			{
				if (messages.GetMessage(i).IsError())
				{
					// Each error ends with a newline, so one error compares equal to its text plus
					// "\n", and no errors give "".
					errors += messages.GetMessage(i).Description + "\n";
				}
			}
			return errors;
		}
	}
}
