/*
 * Converts input metadata by running an external mp.exe program found under the install directory,
 * as a geoprocessing tool. CreateParameters defines five parameters at fixed positions, and the
 * index constants below must match the order in which they are added. Validate fills in a default
 * output path from the conversion type when the output is empty, runs framework validation, and
 * disables the output parameter for the NONE conversion. Execute wraps PrivateExecute, which
 * validates again, gets an input metadata file, builds a quoted command line, runs mp.exe to
 * completion and turns its error log and exit code into messages.
 */
using System;
using System.IO;
using System.Web;
using System.Runtime.InteropServices;
using System.Resources;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Carto;
using System.Diagnostics;
using System.Xml.Xsl;
using ESRI.ArcGIS.GISClient;

namespace ESRI.ArcGIS.GpMetadataFunctions
{
	/// <summary>
	/// The fixed Guid and ComVisible attribute expose this class to COM under a stable identity.
	/// </summary>
	[Guid("72AF76DF-13F5-338E-A2DA-15C821FBB530")]
	[ComVisible(true)]
	public class USGSMPTranslate : IGPFunction, IGPToolBackground
	{
		/// <summary>
		/// These three values are handed back unchanged through HelpContext, HelpFile and
		/// MetadataFile.
		/// </summary>
		private const int HELP_CONTEXT = 2070002;
		private const string HELP_FILE = "ArcInfoMain.chm";
		private const string METADATA_FILE = "USGSMPTranslator_conversion.xml";

		// Constants for conversion types
		private const string MPConversion_NONE = "mp_input_none";
		/// <summary>
		/// Each code below is both a value in the conversion domain and a string compared against
		/// the conversion parameter's text; every code except NONE maps to one mp.exe flag and one
		/// default file extension.
		/// </summary>
		private const string MPConversion_TEXT = "mp_input_text";
		private const string MPConversion_HTML = "mp_input_html";
		private const string MPConversion_SGML = "mp_input_sgml";
		private const string MPConversion_XML  = "mp_input_xml";
		private const string MPConversion_FAQ  = "mp_input_faq";
		private const string MPConversion_DIF  = "mp_input_dif";

		// Default file name for output if not given.
		private const string DEFAULT_OUTPUT_FUNCTIONNAME = "usgsmptranslate";

		// Parameter names
		// Make sure to update the metadata template if you
		// change the values of these constants.
		private const string PARAM_NAME_INPUT = "source";
		/// <summary>
		/// Positions follow the add order in CreateParameters (input 0, config 1, conversion 2,
		/// output 3, errors 4), not the order these constants are declared in.
		/// </summary>
		private const int PARAM_NAME_INPUT_INDEX = 0;
		private const string PARAM_NAME_CONVERSION = "conversion";
		private const int PARAM_NAME_CONVERSION_INDEX = 2;
		private const string PARAM_NAME_OUTPUT = "output";
		private const int PARAM_NAME_OUTPUT_INDEX = 3;
		private const string PARAM_NAME_ERRORS = "errors";
		private const int PARAM_NAME_ERRORS_INDEX = 4;
		private const string PARAM_NAME_CONFIG = "config";
		private const int PARAM_NAME_CONFIG_INDEX = 1;
		/// <summary>
		/// Shared by Validate and PrivateExecute to unpack parameter values into IGPValue objects.
		/// </summary>
		private IGPUtilities gpUtilities = new GPUtilitiesClass();

		public USGSMPTranslate()
		{
		}

		// Creates the parameters used by this tool.
		private static IArray CreateParameters()
		{
			// A new array is built on every call, so ParameterInfo and both validation passes each
			// get fresh parameter definitions.
			IArray parameters=new ESRI.ArcGIS.esriSystem.ArrayClass();
			IGPParameterEdit parameter = null;
            
			parameter = new GPParameterClass();
			// The input parameter's data type comes from Utils.
			parameter.DataType = Utils.GetInputMetadataDataType();
			parameter.Value = new DEFileClass();
			parameter.Name = PARAM_NAME_INPUT;
			parameter.DisplayName = Utils.GetResString("IDS_MP_PARAM_INPUT");
			parameter.Enabled = true;
        
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
			parameters.Add(parameter); // 0

			parameter = new GPParameterClass();
			parameter.DataType = new DEFileTypeClass();	// data type : file type
			parameter.Value = new DEFileClass();						// default value
			parameter.Enabled = true;
			parameter.Name = PARAM_NAME_CONFIG;			// name
			parameter.DisplayName = Utils.GetResString("IDS_MP_PARAM_CONFIG");	// display name
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
			parameters.Add(parameter);  // 1

			parameter = new GPParameterClass();
        
			// The conversion parameter is a string that defaults to the XML code and is limited to
			// the values in the coded-value domain.
			parameter.DataType = new GPStringTypeClass();  // data type: string
			IGPString defaultConversion = new GPStringClass();
			defaultConversion.Value = MPConversion_XML;
			parameter.Value = (IGPValue)defaultConversion;
			parameter.Domain = GetConversionTypeDomain();
			parameter.Name = PARAM_NAME_CONVERSION;
			parameter.DisplayName = Utils.GetResString("IDS_MP_PARAM_CONVERSTION");
			parameter.Enabled = true;
        
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
			parameters.Add(parameter); // 2

			parameter = new GPParameterClass();
        
			// The output is an optional file; _Validate may fill it with a default path.
			parameter.DataType = new DEFileTypeClass();
			parameter.Value = new DEFileClass();

			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;

			
			parameter.DisplayName = Utils.GetResString("IDS_MP_PARAM_OUTPUT");
			parameter.Enabled = true;
			parameter.Name = PARAM_NAME_OUTPUT;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;

			parameters.Add(parameter);  // 3
			
			
			// output errors
			parameter = new GPParameterClass();
			// The error file is optional; when it is empty, PrivateExecute substitutes a temporary
			// file and reports its contents as a warning.
			parameter.DataType = new DEFileTypeClass();
			parameter.Value = new DEFileClass();
			parameter.Enabled = true;
			parameter.Name = PARAM_NAME_ERRORS;
			parameter.DisplayName = Utils.GetResString("IDS_MP_PARAM_ERROR");
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
			parameters.Add(parameter); // 4
        
			return parameters;
		}

		#region IGPFunction Members

		public bool CanRunInBackground
		{
			get
			{
				// Always reports false; the setter ignores any value assigned.
				return false;
			}
			set
			{
			}
		}

		public IArray ParameterInfo
		{
			get 
			{
				return CreateParameters();
			}
		}

        
		// Checks if the conversion type is set to NONE, and disables the
		// output field if this is the case.
		public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
		{
			// All validation work is done in _Validate.
			return _Validate(paramvalues, updateValues, envMgr);
		}

		public IGPMessages _Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
		{				
			if (updateValues) 
			{
				IGPParameterEdit outParam = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_OUTPUT_INDEX);
				string outputVal = gpUtilities.UnpackGPValue(outParam).GetAsText();

				IGPParameterEdit inParam = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_INPUT_INDEX);
				IGPValue inGPVal = gpUtilities.UnpackGPValue(inParam);
				string inputVal = inGPVal.GetAsText();
				// A default path is generated only when the output is empty and the input is set,
				// so a user-chosen output is never overwritten.
				if (outputVal == null || outputVal.Length == 0 ) 
				{
					if (inputVal != null && 0 < inputVal.Length ) 
					{
						IGPParameterEdit convParam = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_CONVERSION_INDEX);
						IGPValue convGPVal = gpUtilities.UnpackGPValue(convParam);
						string convType = convGPVal.GetAsText();
						string extension;
						// The extension follows the conversion code; for example mp_input_faq
						// gives "html". NONE or an unknown code gives null, and then no default is
						// generated.
						if (MPConversion_HTML.Equals(convType)) 
						{
							extension = "html";
						}
						else if (MPConversion_TEXT.Equals(convType)) 
						{
							extension = "txt";
						}
						else if (MPConversion_XML.Equals(convType)) 
						{
							extension = "xml";
						}
						else if (MPConversion_FAQ.Equals(convType)) 
						{
							extension = "html";
						}
						else if (MPConversion_SGML.Equals(convType)) 
						{
							extension = "sgml";
						}
						else if (MPConversion_DIF.Equals(convType)) 
						{
							extension = "dif";
						}
						else 
						{
							extension = null;
						}

						if (extension != null) 
						{
							Utils.GenerateDefaultOutputValue(envMgr, DEFAULT_OUTPUT_FUNCTIONNAME, (IGPParameter)outParam, inGPVal, extension);
						}
					}
				}
			}

			// Framework validation against fresh definitions; on an error the method returns at
			// once and leaves the output's enabled state as it was.
			IGPMessages messages = gpUtilities.InternalValidate(CreateParameters(), paramvalues,
				updateValues, true, envMgr);

			// The message collection is cast to IGPMessage so IsError can test the whole set.
			IGPMessage message = (IGPMessage)messages;
			if (message.IsError()) 
			{
				return messages;
			}

			IGPParameterEdit conversionParam = null;
			IGPValue paramval = null;
			string conversionVal = null;

			conversionParam = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_CONVERSION_INDEX);
			paramval = gpUtilities.UnpackGPValue(conversionParam);
			conversionVal = paramval.GetAsText();

			// Disable output parameter if we don't translate.
			IGPParameterEdit outputParam = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_OUTPUT_INDEX);
			// NONE disables the output; any other value enables it again, so switching away from
			// NONE restores the field.
			if (MPConversion_NONE.Equals(conversionVal)) 
			{
				outputParam.Enabled = false;
			}
			else 
			{
				outputParam.Enabled = true;
			}
			return messages;
		}

		public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages messages)
		{
			// Any exception from the run becomes a single error message instead of propagating to
			// the geoprocessing framework.
			try 
			{
				this.PrivateExecute(paramvalues, trackcancel, envMgr, messages);
			}
			catch (Exception ex) 
			{
				IGPMessage errMsg = new GPMessageClass();
				errMsg.Description = ex.Message;
				errMsg.Type = esriGPMessageType.esriGPMessageTypeError;
				messages.Add(errMsg);
			}
		}

		private void PrivateExecute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
		{
			// Parameters are validated again with updateValues false, so execution does not depend
			// on an earlier Validate call.
			IGPMessages paramMsgs = gpUtilities.InternalValidate(CreateParameters(), paramvalues, false, false, envMgr);
			IGPMessage paramMsg = (IGPMessage)paramMsgs;
			// Check for errors on the parameters.
			if (paramMsg.IsError()) 
			{
				message.Add(paramMsg);
				return;
			}

			IGPParameter param = null;
			IGPValue paramValue = null;
			string inputFile = null;
			string conversionType = null;
			string errFile = null;
			string outFileStr = null;
			string configFile = null;

			// Unpack the input metadata.
			param = (IGPParameter)paramvalues.get_Element(PARAM_NAME_INPUT_INDEX);
			// Errors from building the input file are added to paramMsgs, which is the same object
			// checked through paramMsg just below.
			inputFile = Utils.GenerateInputMetadataFile(param, paramMsgs, true, Utils.GetIdentityXSL());
			if (paramMsg.IsError()) 
			{
				message.Add(paramMsg);
				return;
			}

			param = (IGPParameter)paramvalues.get_Element(PARAM_NAME_CONVERSION_INDEX);
			paramValue =  gpUtilities.UnpackGPValue(param);
			conversionType = paramValue.GetAsText();

			param = (IGPParameter)paramvalues.get_Element(PARAM_NAME_OUTPUT_INDEX);
			paramValue = gpUtilities.UnpackGPValue(param);
			outFileStr = paramValue.GetAsText();

			param = (IGPParameter)paramvalues.get_Element(PARAM_NAME_ERRORS_INDEX);
			paramValue = gpUtilities.UnpackGPValue(param);
			errFile = paramValue.GetAsText();

			param = (IGPParameter)paramvalues.get_Element(PARAM_NAME_CONFIG_INDEX);
			paramValue = gpUtilities.UnpackGPValue(param);
			configFile = paramValue.GetAsText();

			Process convProcess = new Process();
			convProcess.EnableRaisingEvents = false;
			string installDir = Utils.GetInstallDir();
			if (installDir == null) 
			{
				IGPMessage installDirErr = new GPMessageClass();
				installDirErr.Type =esriGPMessageType.esriGPMessageTypeError;
				installDirErr.Description = string.Format(Utils.GetResString("IDS_INSTALLDIR_NOT_FOUND"));
				message.Add(installDirErr);
				return;
			}
			// The path is a plain concatenation, so installDir must end with a backslash; "C:\X\"
			// gives "C:\X\bin\mp.exe".
			string mpExeFile = installDir + @"bin\mp.exe";

			if (!File.Exists(mpExeFile)) 
			{
				IGPMessage errorMsg = new GPMessageClass();
				errorMsg.Description = String.Format(Utils.GetResString("IDS_MP_NOT_FOUND"), mpExeFile);
				errorMsg.Type = esriGPMessageType.esriGPMessageTypeError;
				message.Add(errorMsg);
				return;
			}

			convProcess.StartInfo.FileName= mpExeFile;
			// argString starts as null; += on a null string in C# treats it as empty, so the first
			// append works.
			string argString = null;
		
			if (null != configFile && 0 < configFile.Length)
				argString += @"-c """ + configFile + @""" ";

			// isErrSet records whether the user gave an error file; if not, a temporary file is
			// passed with -e and later read, deleted and reported.
			bool isErrSet = true;
			if (errFile != null && 0 < errFile.Length) 
			{
				argString += @"-e """ + errFile + @""" ";
			}
			else 
			{
				isErrSet = false;
				errFile = Path.GetTempFileName();
				argString += @"-e """ + errFile + @""" ";
			}

			// Determine conversion type and update the argument list. An empty output string is
			// still passed as "" after the conversion flag; Validate leaves the output empty for
			// NONE, and NONE adds no flag.
			if (MPConversion_HTML.Equals(conversionType)) 
			{
				argString += @"-h """ + outFileStr + @""" ";
			}
			else if (MPConversion_TEXT.Equals(conversionType)) 
			{
				argString += @"-t """ + outFileStr + @""" ";
			}
			else if (MPConversion_XML.Equals(conversionType)) 
			{
				argString += @"-x """ + outFileStr + @""" ";
			}
			else if (MPConversion_FAQ.Equals(conversionType)) 
			{
				argString += @"-f """ + outFileStr + @""" ";
			}
			else if (MPConversion_SGML.Equals(conversionType)) 
			{
				argString += @"-s """ + outFileStr + @""" ";
			}
			else if (MPConversion_DIF.Equals(conversionType)) 
			{
				argString += @"-d """ + outFileStr + @""" ";
			}
			else if (!MPConversion_NONE.Equals(conversionType)) 
			{
				IGPMessage invConvMsg = new GPMessageClass();
				invConvMsg.Description = "Illegal conversion type, found: " + conversionType;
				invConvMsg.Type = esriGPMessageType.esriGPMessageTypeError;
				message.Add(invConvMsg);
				return;
			}
      
			// The command line is complete, add the input file.
			argString += @""""+inputFile+@""" ";

			// Echo command line
			IGPMessage argStringMsg = new GPMessageClass();
			// The full command line is echoed as an informative message before the process runs.
			argStringMsg.Description = String.Format(Utils.GetResString("IDS_MP_RUNNING"), argString);
			argStringMsg.Type = esriGPMessageType.esriGPMessageTypeInformative;
			message.Add(argStringMsg);
			
			convProcess.StartInfo.Arguments = argString;
        
			try 
			{
				// A failure to start the process becomes an error message and ends the run.
				convProcess.Start();
			}
			catch (Exception ex) {
				IGPMessage statMsg = new GPMessageClass();
				statMsg.Description = ex.Message;
				statMsg.Type = esriGPMessageType.esriGPMessageTypeError;
				message.Add(statMsg);
				return;
			}
     
			// Waits until mp.exe has finished, so its output and exit code are complete.
			convProcess.WaitForExit();

			// The temporary log is read only after the process has exited; its contents are added
			// as a warning, even when empty.
			if (!isErrSet) 
			{
				// Dump out error messages
				StreamReader strm = new  StreamReader(errFile);
				string errStr = strm.ReadToEnd();
				strm.Close();
				File.Delete(errFile);
				IGPMessage errMsg = new GPMessageClass();
				errMsg.Description = errStr;
				errMsg.Type = esriGPMessageType.esriGPMessageTypeWarning;
				message.Add(errMsg);
			}

			// ExitCode is read before Close, because once Close releases the process it can no
			// longer be read.
			int exitCode = convProcess.ExitCode;
			convProcess.Close();
  
			// A nonzero exit code becomes an error message; zero adds nothing.
			if (0 !=  exitCode)
			{
				IGPMessage statMsg = new GPMessageClass();
				statMsg.Description = String.Format(Utils.GetResString("IDS_MP_EXIT_CODE"), exitCode);
				statMsg.Type = esriGPMessageType.esriGPMessageTypeError;
				message.Add(statMsg);
			}
		}

		public string Name
		{
			get
			{
				// The internal tool name, separate from the localized display name.
				return "USGSMPTranslator";
			}
		}

		public string DisplayName
		{
			get
			{
				return Utils.GetResString("IDS_USGSMPTRANSLATE_DISP");
			}
		}

		/// <summary>
		/// The name object is built by MetadataToolsFactory for the translator entry.
		/// </summary>
		public ESRI.ArcGIS.esriSystem.IName FullName
		{
			get
			{
				MetadataToolsFactory factory = new MetadataToolsFactory();				
				IName name = (IName) factory.CreateGPFunctionNames(PrepFunctionName.MetadataPreparationTranslator);

				return name;
			}
		}

		public bool IsLicensed()
		{
			// Always reports the tool as licensed.
			return true;
		}

		public ESRI.ArcGIS.esriSystem.UID DialogCLSID
		{
			get
			{
				// Returns null, so no dialog class is given.
				return null;
			}
		}

		
		public string MetadataFile
		{
			get
			{
				return METADATA_FILE;
			}
		}

		
		public int HelpContext
		{
			get
			{
				return HELP_CONTEXT;
			}
		}

		public string HelpFile
		{
			get
			{
				return HELP_FILE;
			}
		}

		public object  GetRenderer(IGPParameter pParam)
		{
			// Returns null for every parameter.
			return null;
		}

		#endregion		

		/// <summary>
		/// Builds the coded-value domain that pairs each conversion code with its label, starting
		/// with NONE.
		/// </summary>
		private static IGPDomain GetConversionTypeDomain()
		{
			IGPCodedValueDomain domain = new GPCodedValueDomainClass();
			domain.AddStringCode(MPConversion_NONE, "NONE");
			domain.AddStringCode(MPConversion_XML, "XML");
			domain.AddStringCode(MPConversion_HTML, "HTML");
			domain.AddStringCode(MPConversion_TEXT, "TEXT");
			domain.AddStringCode(MPConversion_FAQ, "FAQ");
			domain.AddStringCode(MPConversion_SGML, "SGML");
			domain.AddStringCode(MPConversion_DIF, "DIF");
			return domain as IGPDomain;
		}
	}
}
