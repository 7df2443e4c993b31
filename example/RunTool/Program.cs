/*
 * Runs one geoprocessing tool from the command line the way a host would. With no arguments it
 * prints every tool the factory lists, with its numbered parameters. Otherwise it fills the named
 * tool's parameters from the remaining arguments, validates them, executes the tool and prints
 * both message lists. Execution happens only when validation reported no error. The exit code is 0
 * on success and 1 for an unknown tool, a validation error or an execution error.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.GpMetadataFunctions;

namespace RunTool
{
	/// <summary>
	/// Plays the host's part for one tool run: RunTool &lt;tool Name&gt; &lt;value&gt;... sets the
	/// parameters in order ("#" leaves one as it is), validates, executes and prints the messages.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			MetadataToolsFactory factory = new MetadataToolsFactory();
			if (args.Length == 0)
			{
				ListTools(factory);
				return 0;
			}

			IGPFunction tool = factory.GetFunction(args[0]);
			if (tool == null)
			{
				Console.WriteLine("Unknown tool: " + args[0]);
				return 1;
			}

			IArray parameters = tool.ParameterInfo;
			// Argument i fills parameter i-1, and the bound on parameters.Count drops extra
			// arguments silently: with three parameters, RunTool T a # c d sets the first to a,
			// leaves the second, sets the third to c and ignores d.
			for (int i = 1; i < args.Length && i <= parameters.Count; i++)
			{
				if (args[i] == "#")
				{
					continue;
				}
				IGPParameterEdit parameter = (IGPParameterEdit)parameters.get_Element(i - 1);
				// A parameter with no value gets a new one made by its data type from the text; an
				// existing value object is changed in place with SetAsText, so the parameter keeps
				// the same object.
				if (parameter.Value == null)
				{
					parameter.Value = parameter.DataType.CreateValue(args[i]);
				}
				else
				{
					parameter.Value.SetAsText(args[i]);
				}
			}

			IGPMessages messages = tool.Validate(parameters, true, null);
			Print(messages);
			// The cast works only because the returned list also implements IGPMessage, as
			// GPMessagesClass does; its IsError is true when any message in it is an error.
			if (((IGPMessage)messages).IsError())
			{
				return 1;
			}

			GPMessagesClass executeMessages = new GPMessagesClass();
			tool.Execute(parameters, null, null, executeMessages);
			Print(executeMessages);
			return executeMessages.IsError() ? 1 : 0;
		}

		static void Print(IGPMessages messages)
		{
			for (int i = 0; i < messages.Count; i++)
			{
				IGPMessage message = messages.GetMessage(i);
				// Strips the enum prefix, so esriGPMessageTypeError prints as Error.
				Console.WriteLine(message.Type.ToString().Replace("esriGPMessageType", "") + ": " + message.Description);
			}
		}

		static void ListTools(MetadataToolsFactory factory)
		{
			IArray names = factory.GetFunctionNames();
			for (int i = 0; i < names.Count; i++)
			{
				IGPName name = (IGPName)names.get_Element(i);
				Console.WriteLine(name.Name + " - " + name.DisplayName + ": " + name.Description);
				// A new tool object is created for each name just to read its parameter list; type
				// and direction print lower-cased without their enum prefix, e.g. required input.
				IArray parameters = factory.GetFunction(name.Name).ParameterInfo;
				for (int j = 0; j < parameters.Count; j++)
				{
					IGPParameter parameter = (IGPParameter)parameters.get_Element(j);
					Console.Write("  " + (j + 1) + ". " + parameter.Name + " (" + parameter.DisplayName + "), "
						+ parameter.ParameterType.ToString().Replace("esriGPParameterType", "").ToLower() + " "
						+ parameter.Direction.ToString().Replace("esriGPParameterDirection", "").ToLower());
					GPCodedValueDomainClass domain = parameter.Domain as GPCodedValueDomainClass;
					if (domain != null)
					{
						Console.Write(", one of: " + string.Join(" ", new System.Collections.Generic.List<string>(domain.Codes.Keys).ToArray()));
					}
					Console.WriteLine();
				}
			}
		}
	}
}
