/*
 * Converts a dataset's metadata into a new XML file, steered by a translator configuration file,
 * and exposes this as a geoprocessing tool. CreateParameters defines the four parameters: input,
 * translator, output and log. ParameterInfo, Validate and PrivateExecute all start from a fresh
 * copy of these. Validate fills in empty output and log paths from the input's name. Execute runs
 * PrivateExecute, which first writes the source metadata to a file. It then either applies one
 * XSLT straight to the output, or builds a model from imports and optional XSLT-produced
 * assertions, evaluates and validates it, and generates the output from a template while logging
 * to the log file.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;

using IOException = System.IO.IOException;

namespace ESRI.ArcGIS.GpMetadataFunctions
{
    [ComVisible(true)]
	[Guid("C6FFC000-6780-350D-908B-15EB7787A0CD")]
	public class ESRITranslate : IGPFunction, IGPToolBackground
	{
		/// <summary>
		/// These three constants are returned unchanged by HelpContext, HelpFile and MetadataFile.
		/// </summary>
		private const int HELP_CONTEXT = 2070001;
		private const string HELP_FILE = "ArcInfoMain.chm";
		private const string METADATA_FILE = "ESRITranslator_conversion.xml";

		private const string PARAM_NAME_INPUT = "source";
		/// <summary>
		/// The indexes must match the order CreateParameters adds parameters in: input 0,
		/// translator 1, output 2, log 3. The log index is declared before output's here, but the
		/// log is still the fourth parameter.
		/// </summary>
		private const int PARAM_NAME_INPUT_INDEX = 0;

		private const string PARAM_NAME_TRANSLATOR = "translator";
		private const int PARAM_NAME_TRANSLATOR_INDEX = 1;

		private const string PARAM_NAME_LOG = "logfile";
		private const int PARAM_NAME_LOG_INDEX = 3;

		private const string PARAM_NAME_OUTPUT = "output";
		private const int PARAM_NAME_OUTPUT_INDEX = 2;

		/// <summary>
		/// Passed to Utils.GenerateDefaultOutputValue with the extensions below when Validate
		/// derives the default output (xml) and log (log) paths.
		/// </summary>
		private const string DEFAULT_OUTPUT_FUNCTIONNAME = "esritranslate";
		private const string OUTPUT_FILE_EXTENSION = "xml";
		private const string LOG_FILE_EXTENSION = "log";

		/// <summary>
		/// Shared by Validate and PrivateExecute for validating parameter arrays and unpacking
		/// parameter values.
		/// </summary>
		private IGPUtilities gpUtilities = new GPUtilitiesClass();

		public ESRITranslate()
		{}

		/// <summary>
		/// Builds a new array on every call, so each validation compares against unmodified
		/// definitions. Output and log are derived output parameters that start with empty DEFile
		/// values, which Validate fills in.
		/// </summary>
		private static IArray CreateParameters()
		{
			IArray parameters = new ESRI.ArcGIS.esriSystem.ArrayClass();
			IGPParameterEdit pParam = null;

			pParam = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
			pParam.DataType = Utils.GetInputMetadataDataType();
			pParam.Value = new ESRI.ArcGIS.DataSourcesFile.DEFileClass();
			pParam.Name = PARAM_NAME_INPUT;
			pParam.DisplayName = Utils.GetResString("IDS_TRANSLATOR_PARAM_INPUT");
			pParam.Enabled = true;
			pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			pParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
			parameters.Add(pParam);

			pParam = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
			pParam.DataType = new DEFileTypeClass();
			pParam.Name = PARAM_NAME_TRANSLATOR;
			pParam.DisplayName = Utils.GetResString("IDS_TRANSLATOR_PARAM_TRANSLATOR");
			pParam.Enabled = true;
			pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			pParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
			parameters.Add(pParam);

			pParam = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
			pParam.DataType = new DEFileTypeClass();
			DEFile file = new ESRI.ArcGIS.DataSourcesFile.DEFileClass();
			pParam.Value = (IGPValue)file;
			pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
			pParam.DisplayName = Utils.GetResString("IDS_TRANSLATOR_PARAM_OUTPUT");
			pParam.Enabled = true;
			pParam.Name = PARAM_NAME_OUTPUT;
			pParam.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
			parameters.Add(pParam);

			pParam = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
			pParam.DataType = new DEFileTypeClass();
			DEFile logFile = new DEFileClass();

			pParam.Value = (IGPValue)logFile;
			pParam.Enabled = true;
			pParam.Name = PARAM_NAME_LOG;
			pParam.DisplayName = Utils.GetResString("IDS_TRANSLATOR_PARAM_LOG");
			pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
			pParam.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
			parameters.Add(pParam);

			return parameters;
		}

		#region IGPFunction implementation
		/// <summary>
		/// Always false; the setter discards whatever value it is given.
		/// </summary>
		public bool CanRunInBackground
		{
			get { return false; }
			set { }
		}

		public ESRI.ArcGIS.esriSystem.IArray ParameterInfo
		{
			get 
			{ 
				return CreateParameters();
			}
		}

		/// <summary>
		/// Validates against fresh definitions first. When updateValues is set, it fills in empty
		/// output and log values from the input, then validates again. The second result replaces
		/// the first, so the returned messages cover the generated defaults.
		/// </summary>
		public IGPMessages Validate(ESRI.ArcGIS.esriSystem.IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
		{
			IGPMessages pmessages = gpUtilities.InternalValidate(CreateParameters(), paramvalues, updateValues, true, envMgr);

			if (updateValues)
			{
				IGPParameterEdit pOut = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_OUTPUT_INDEX);
				string output = gpUtilities.UnpackGPValue(pOut).GetAsText();

				IGPParameterEdit pIn = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_INPUT_INDEX);
				IGPValue pDataFile = gpUtilities.UnpackGPValue(pIn);
				string fileName = pDataFile.GetAsText();
				if (output == null || output.Length == 0) // If no output file value then generate a default one based on the input filename.
				{
					// Defaults are generated only when the input has text; with an empty input
					// both output and log stay empty.
					if (fileName != null && 0 < fileName.Length)
					{
						Utils.GenerateDefaultOutputValue(envMgr, DEFAULT_OUTPUT_FUNCTIONNAME, (IGPParameter)pOut, pDataFile, OUTPUT_FILE_EXTENSION);
					}
				}

				IGPParameterEdit pLog = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_LOG_INDEX);
				string log = gpUtilities.UnpackGPValue(pLog).GetAsText();
				if (log == null || log.Length == 0) // If no log file value then generate a default one based on the input filename.
				{
					if (fileName != null && 0 < fileName.Length)
					{
						Utils.GenerateDefaultOutputValue(envMgr, DEFAULT_OUTPUT_FUNCTIONNAME, (IGPParameter)pLog, pDataFile, LOG_FILE_EXTENSION);
					}
				}

				pmessages = gpUtilities.InternalValidate(CreateParameters(), paramvalues, updateValues, true, envMgr);
			}
			return pmessages;
		}

		/// <summary>
		/// Any exception from PrivateExecute becomes a single error message holding only its text;
		/// nothing is rethrown to the caller.
		/// </summary>
		public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages messages)
		{
			try
			{
				PrivateExecute(paramvalues, trackcancel, envMgr, messages);
			}
			catch (Exception e)
			{
				IGPMessage message = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
				message.Description = e.Message;
				message.Type = esriGPMessageType.esriGPMessageTypeError;
				messages.Add(message);
			}
		}

		private void PrivateExecute(ESRI.ArcGIS.esriSystem.IArray paramvalues, ESRI.ArcGIS.esriSystem.ITrackCancel trackcancel, ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, ESRI.ArcGIS.Geodatabase.IGPMessages messages)
		{
			//declare our variables
			IGPParameter pParam = null;
			IGPValue gpValue = null;
			string metadataFileName = null;
			string translatorFilename = null;
			string logFileName = null;
			string outputFileName = null;
			IGPMessage gpMessage = null;

			// Validates without updating values. The message set is cast to IGPMessage so that one
			// IsError call covers the whole set.
			IGPMessages validationMessages = gpUtilities.InternalValidate(CreateParameters(), paramvalues, false, false, envMgr);
			gpMessage = (IGPMessage)validationMessages;
			if (gpMessage.IsError())
			{
				messages.Add(gpMessage);
				return;
			}

			// Dump in the source metadata
			pParam = (IGPParameter)paramvalues.get_Element(PARAM_NAME_INPUT_INDEX);
			// validationMessages is passed in, so any errors GenerateInputMetadataFile adds show
			// up in the same gpMessage checked next. The returned path feeds both the XSLT-only
			// branch and the model import.
			metadataFileName = Utils.GenerateInputMetadataFile(pParam, validationMessages, true, null);
			if (gpMessage.IsError())
			{
				messages.Add(gpMessage);
				return;
			}

			// Get the translation filename
			pParam = (IGPParameter)paramvalues.get_Element(PARAM_NAME_TRANSLATOR_INDEX);
			gpValue = gpUtilities.UnpackGPValue(pParam);
			translatorFilename = gpValue.GetAsText();
			// Only null is caught here; any other value, even an empty one, goes on to the
			// File.Exists check below, whose error message includes the name.
			if (translatorFilename == null)
			{
				gpMessage = new GPMessage();
				gpMessage.Description = Utils.GetResString("IDS_TRANSLATOR_NOT_FOUND");
				gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
				messages.Add(gpMessage);
				return;
			}
			// get the output
			pParam = (IGPParameter)paramvalues.get_Element(PARAM_NAME_OUTPUT_INDEX);
			gpValue = gpUtilities.UnpackGPValue(pParam);
			outputFileName = gpValue.GetAsText();
			pParam = (IGPParameter)paramvalues.get_Element(PARAM_NAME_LOG_INDEX);
			gpValue = gpUtilities.UnpackGPValue(pParam);
			logFileName = gpValue.GetAsText();
			
			// Load the translation configuration
			Translation translation = null;
			if (System.IO.File.Exists(translatorFilename))
			{
				// The working path computed from the translator file is passed along with the file
				// itself; the template below is resolved against the same working path.
				translation = new Translation(Utils.GetWorkingPath(translatorFilename), translatorFilename);
			}
			else
			{
				gpMessage = new GPMessage();
				gpMessage.Description = Utils.GetResString("IDS_TRANSLATOR_NOT_FOUND") + ": " + translatorFilename;
				gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
				messages.Add(gpMessage);
				return;
			}

			// The XSLT-only branch transforms the dumped metadata file straight into the output
			// file, with no model, log file or template.
			if (translation.XsltOnly)
			{
				// Use XSLT to do the transformation
				System.IO.TextWriter outWriter = null;
				try
				{
					string xsltFilename = translation.ExtractUrl(translation.XSLT);
					System.Xml.Xsl.XslCompiledTransform xslt = new System.Xml.Xsl.XslCompiledTransform();
					xslt.Load(xsltFilename);
					// FileMode.Create truncates any existing output file.
					System.IO.FileStream outStream = new System.IO.FileStream(outputFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
					outWriter = new System.IO.StreamWriter(outStream, System.Text.Encoding.UTF8);
					System.Xml.XmlTextWriter outXmlWriter = new System.Xml.XmlTextWriter(outWriter);
					outXmlWriter.Indentation = 2;
					outXmlWriter.Formatting = System.Xml.Formatting.Indented;

					System.Xml.Xsl.XsltArgumentList argList = new System.Xml.Xsl.XsltArgumentList();
					// Registering XsltExtFunctions under this namespace lets the stylesheet call
					// its methods; the pre-process branch below registers it the same way.
					argList.AddExtensionObject("http://www.esri.com/metadata/", new XsltExtFunctions());

					xslt.Transform(metadataFileName, argList, outXmlWriter);
					// Closing the XmlTextWriter also closes the StreamWriter beneath it. On an
					// exception, CleanStreams disposes outWriter instead, and does nothing if it
					// was never assigned.
					outXmlWriter.Close();
				}
				catch (System.Exception e)
				{
					gpMessage = new GPMessage();
					gpMessage.Description = e.Message;
					gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
					messages.Add(gpMessage);
					CleanStreams(outWriter);
				}
			}
			else
			{
				// If we have and XSLT pre-process using it first.
				bool usingTransform = translation.XSLT != null && 0 < translation.XSLT.Length;
				System.IO.StringWriter xsltWriter = null; // used as a sink for transform output
				if (usingTransform)
				{
					xsltWriter = new System.IO.StringWriter();

					// apply the transformation, write output to sink
					string xsltFilename = translation.ExtractUrl( translation.XSLT);
					System.Xml.Xsl.XslCompiledTransform xslt = null;
					try
					{
						xslt = new System.Xml.Xsl.XslCompiledTransform();
						// Only XmlException is caught here; other exception types from Load
						// propagate out to Execute, which reports just their message.
						xslt.Load(xsltFilename);
					}
					catch (System.Xml.XmlException e)
					{
						gpMessage = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
						gpMessage.Description = String.Format(Utils.GetResString("IDS_XSLT_LOAD"), xsltFilename, e.Message);
						gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
						messages.Add(gpMessage);
						return;
					}

					System.Xml.XmlDocument src = null;
					try
					{
						src = new System.Xml.XmlDocument();
						// With no resolver, loading fetches no external DTDs or entities.
						src.XmlResolver = null;
						src.Load(metadataFileName);
					}
					catch (System.Xml.XmlException e)
					{
						gpMessage = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
						gpMessage.Description = String.Format(Utils.GetResString("IDS_SOURCE_LOAD"), metadataFileName, e.Message);
						gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
						messages.Add(gpMessage);
						return;
					}

					System.Xml.XmlWriter xWriter = new System.Xml.XmlTextWriter(xsltWriter);
					try
					{
						System.Xml.Xsl.XsltArgumentList argList = new System.Xml.Xsl.XsltArgumentList();
						argList.AddExtensionObject("http://www.esri.com/metadata/", new XsltExtFunctions());
						// The transform output stays in memory in xsltWriter until it is read back
						// as assertions after the import. These early returns all happen before
						// the log file is opened.
						xslt.Transform(src, argList, xWriter);
					}
					catch (System.Exception e)
					{
						gpMessage = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
						gpMessage.Description = String.Format(Utils.GetResString("IDS_XSLT_TRANSFORM"), xsltFilename, e.Message);
						gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
						messages.Add(gpMessage);
						return;
					}
				}

				System.IO.TextWriter logWriter = null;
				// Precedence runs log parameter, then the configuration's LogFile, then a new temp
				// file. For example, an empty log parameter with LogFile "run.log" gives
				// "run.log"; an empty parameter and a null LogFile give a temp file.
				logFileName = logFileName != null && 0 < logFileName.Length ? logFileName : translation.LogFile != null ? translation.LogFile : System.IO.Path.GetTempFileName();
				// Opened in Append mode, so earlier runs' log content is kept.
				System.IO.FileStream logStream = new System.IO.FileStream(logFileName, System.IO.FileMode.Append, System.IO.FileAccess.Write);
				logWriter = new System.IO.StreamWriter(logStream);
				// Set the log stream target to the new stream.
				ESRI.ArcGIS.MetadataTranslator.LogFactory.ConfigureAppender(logWriter);

				// Configure the Logger
				ESRI.ArcGIS.MetadataTranslator.ILog logger = ESRI.ArcGIS.MetadataTranslator.LogFactory.CreateLog("ESRITranslator");
				// The configured level string wins; otherwise the level is set to 2.
				if (translation.LogLevel != null)
				{
					ESRI.ArcGIS.MetadataTranslator.LogFactory.SetLogLevel(translation.LogLevel);
				}
				else
				{
					ESRI.ArcGIS.MetadataTranslator.LogFactory.Level = 2;
				}

				// Create the model.
				ESRI.ArcGIS.MetadataTranslator.IModelFactory modelFactory = new ESRI.ArcGIS.MetadataTranslator.ModelFactory();
				ESRI.ArcGIS.MetadataTranslator.IModel model = modelFactory.CreateModel();
				// An extended model stores the source metadata predicate.
				if (model is ESRI.ArcGIS.MetadataTranslator.IExtendLogic)
				{
					// The source-metadata predicate is added only when the model implements
					// IExtendLogic.
					createBase64Predicate(model as ESRI.ArcGIS.MetadataTranslator.IExtendLogic, metadataFileName);
				}

				// The model's trace output goes to the same logger, and so to the log file.
				model.Tracer = new ESRI.ArcGIS.MetadataTranslator.TracerLog(logger);
				logger.Info("Starting translation...");
				logger.Info("Reading imports into model...");

				// Import our metadata into the model (uses the appropriate asertion reader.)
				ESRI.ArcGIS.MetadataTranslator.IO.AssertionErrorHandlerLog errorHandler = new ESRI.ArcGIS.MetadataTranslator.IO.AssertionErrorHandlerLog(logger, false);
				ESRI.ArcGIS.MetadataTranslator.IO.AssertionReaderErrors errorKeeper = new ESRI.ArcGIS.MetadataTranslator.IO.AssertionReaderErrors(false);
				// The tee sends each assertion error both to the log and to errorKeeper, whose
				// HasErrors ends the run after the transformed assertions are read.
				ESRI.ArcGIS.MetadataTranslator.IO.AssertionErrorHandlerTee tee = new ESRI.ArcGIS.MetadataTranslator.IO.AssertionErrorHandlerTee(errorHandler, errorKeeper);
				try
				{
					// Doing the import into the model (uses the appropriate asertion reader.)
					translation.Import(model, tee);
				}
				catch (System.Exception e)
				{
					// From here on the log file is open, so every early return first closes
					// logWriter.
					gpMessage = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
					gpMessage.Description = e.Message;
					gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
					messages.Add(gpMessage);
					CleanStreams(logWriter);
					return;
				}

				// If we used the transform ingest its output
				if (null != xsltWriter)
				{
					// Transformed assertions are read with the same tee as the import, so their
					// errors also reach errorKeeper.
					logger.Info("Reading transformed metadata into model...");
					string assertions = xsltWriter.ToString();
					if (logger.IsDebugEnabled) logger.Debug("Assertions:\n" + assertions);
					System.IO.TextReader reader;
					System.Xml.XmlReader xReader;
					reader = new System.IO.StringReader(assertions);
					xReader = new System.Xml.XmlTextReader(reader);
					ESRI.ArcGIS.MetadataTranslator.IO.AssertionXmlReader asserter = new ESRI.ArcGIS.MetadataTranslator.IO.AssertionXmlReader(model);
					asserter.ErrorHandler = tee;
					try
					{
						asserter.Read(xReader);
					}
					catch (System.Exception e)
					{
						IGPMessage pm = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
						pm.Description = String.Format(Utils.GetResString("IDS_MODEL_CREATE_ERROR"), e.Message);
						pm.Type = esriGPMessageType.esriGPMessageTypeError;
						messages.Add(pm);
						CleanStreams(logWriter);
						return;
					}

					// errorKeeper is consulted only inside this block, so import errors with no
					// XSLT in use reach the log but do not stop the run.
					if (errorKeeper.HasErrors)
					{
						IGPMessage pm = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
						// No exception text is available here, so the detail slot is filled with
						// an empty string.
						pm.Description = String.Format(Utils.GetResString("IDS_MODEL_CREATE_ERROR"), "");
						pm.Type = esriGPMessageType.esriGPMessageTypeError;
						messages.Add(pm);
						CleanStreams(logWriter);
						return;
					}
				}

				// evaluate all the rules
				model.EvaluateRules();

				// Do any requested validation first
				if (0 < translation.Validators.Length)
				{
					// vMessages forwards to the tool's messages; its last argument is true only
					// when StopOnErrors is Any.
					ESRI.ArcGIS.MetadataTranslator.Schema.ValidationErrors valErrors = new ESRI.ArcGIS.MetadataTranslator.Schema.ValidationErrors(false);
					ValidationMessages vMessages = new ValidationMessages(valErrors, messages, TranslatorStopOnErrors.Any == translation.StopOnErrors);
					try
					{
						translation.Validate(model, vMessages);
					}
					catch (System.Exception e)
					{
						IGPMessage pm = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
						pm.Description = String.Format(Utils.GetResString("IDS_MODEL_CREATE_ERROR"), e.Message);
						pm.Type = esriGPMessageType.esriGPMessageTypeError;
						messages.Add(pm);
						CleanStreams(logWriter);
						return;
					}
					if (valErrors.HasError)
					{
						// Example: with validation errors, StopOnErrors.No carries on to
						// generation, while Yes or Any adds an error and stops.
						if (TranslatorStopOnErrors.Yes == translation.StopOnErrors || TranslatorStopOnErrors.Any == translation.StopOnErrors)
						{
							IGPMessage pm = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
							pm.Description = String.Format(Utils.GetResString("IDS_VALIDATION_FAILED"));
							pm.Type = esriGPMessageType.esriGPMessageTypeError;
							messages.Add(pm);
							CleanStreams(logWriter);
							return;
						}
					}
				}

				string templateUri = translation.Template;
				ESRI.ArcGIS.MetadataTranslator.Template.TemplateUrl templ = new ESRI.ArcGIS.MetadataTranslator.Template.TemplateUrl(Utils.GetWorkingPath(translatorFilename), templateUri);
				// The observer and GeneratorMessages both get the same flag, true only for
				// StopOnErrors.Any.
				ESRI.ArcGIS.MetadataTranslator.Template.GeneratorObserverLog genObserver = new ESRI.ArcGIS.MetadataTranslator.Template.GeneratorObserverLog(logger, TranslatorStopOnErrors.Any == translation.StopOnErrors);
				GeneratorMessages gMessages = new GeneratorMessages(genObserver, messages, (TranslatorStopOnErrors.Any == translation.StopOnErrors));
				System.IO.TextWriter outWriter = null;
				try
				{
					// With no output path, the result is written to a new temp file.
					if (outputFileName == null || outputFileName.Length == 0)
					{
						outputFileName = System.IO.Path.GetTempFileName();
					}
					// FileMode.Create truncates an existing output file.
					System.IO.FileStream outStream = new System.IO.FileStream(outputFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
					outWriter = new System.IO.StreamWriter(outStream, System.Text.Encoding.UTF8);
					ESRI.ArcGIS.MetadataTranslator.Template.Generator gen = new ESRI.ArcGIS.MetadataTranslator.Template.Generator(
						new System.Xml.XmlTextWriter(outWriter)
						{
							Indentation=2,
							Formatting=System.Xml.Formatting.Indented
						});
					gen.Observer = gMessages;
					// The evaluated model serves as the generator's solver.
					gen.Solver = model;

					gen.Generate(templ);

					// Closed here before genObserver is checked; the finally block disposes the
					// writer again, and CleanStreams swallows any exception from that.
					outWriter.Close();
					outStream.Close();
					if (genObserver.HasErrors)
					{
						IGPMessage pm = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
						pm.Description = "Generator had errors.";
						// Example: StopOnErrors.No turns generator errors into a warning, and Yes
						// or Any into an error. Either way the output file has already been
						// written.
						if (TranslatorStopOnErrors.No == translation.StopOnErrors)
						{
							pm.Type = esriGPMessageType.esriGPMessageTypeWarning;
						}
						else
						{
							pm.Type = esriGPMessageType.esriGPMessageTypeError;
						}
						messages.Add(pm);
						return;
					}
				}
				catch (System.Exception e)
				{
					// This also catches failures to open the output file, and to create the
					// generator.
					IGPMessage pm = new ESRI.ArcGIS.Geodatabase.GPMessageClass();
					pm.Description = String.Format(Utils.GetResString("IDS_GENERATION_ERROR"), e.Message);
					pm.Type = esriGPMessageType.esriGPMessageTypeError;
					messages.Add(pm);
					return;
				}
				finally
				{
					// Closes the log and the output on every path through generation, including success
					// and the error returns above.
					CleanStreams(outWriter);
					CleanStreams(logWriter);
				}
			}
		}

		/// <summary>
		/// Disposes a writer if it is not null and swallows any exception, so it can be called on
		/// writers that are already closed or were never opened.
		/// </summary>
		private void CleanStreams(System.IO.TextWriter tw)
		{
			if (null != tw)
			{
				try
				{ tw.Dispose(); }
				catch (System.Exception) {}
			}
		}

		/// <summary>
		/// Reads the base64 text and MD5 digest from the dumped metadata file. If there is no text,
		/// nothing is added; otherwise it registers a "base64sourcemetadata" relation whose solver
		/// carries the text, a fixed file name, a label and the digest. The digest is read even
		/// when the text turns out to be null.
		/// </summary>
		private void createBase64Predicate(ESRI.ArcGIS.MetadataTranslator.IExtendLogic model, string filename)
		{
			string text = Utils.ExtractBase64FromTextFile(filename);
			string md5 = Utils.ExtractMD5DigestFromFile(filename);
			if (text == null)
				return;
			ESRI.ArcGIS.MetadataTranslator.TypeDef pred = new ESRI.ArcGIS.MetadataTranslator.TypeDef("http://www.esri.com/metadata/translator/ctrl/", "base64sourcemetadata");
			pred.Solver = new ESRI.ArcGIS.MetadataTranslator.BuiltIns.Base64SourcePredicate(text, "source_metadata.xml", "original metadata", md5);
			model.AddRelation(pred);
		}
		#endregion

		#region IGPFunction Members
		// Full name is a com registration friendly name
		public IName FullName
		{
			get
			{
				// The name comes from the factory's entry for utilESRITranslate in
				// enumMetadataUtility.
				MetadataToolsFactory mdToolsFact = new MetadataToolsFactory();

				//get the name of the function
				IName FullName = (IName)mdToolsFact.CreateGPFunctionNames((int)enumMetadataUtility.utilESRITranslate);
				return FullName;
			}
		}

		// Function Name is the function name called from IGPUtilities.ExecuteFCUN
		public string Name
		{
			get
			{
				// PrivateExecute uses the same string as the logger name.
				return "ESRITranslator";
			}
		}

		public string DisplayName
		{
			get
			{
				return Utils.GetResString("IDS_ESRITRANSLATE_DESC");
			}
		}

		public bool IsLicensed()
		{
			// Always true; no license check is made.
			return true;
		}

		public UID DialogCLSID
		{
			get
			{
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

		public object GetRenderer(ESRI.ArcGIS.Geoprocessing.IGPParameter pParam)
		{
			return null;
		}
		#endregion
	}
}
