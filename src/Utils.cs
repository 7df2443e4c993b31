/*
 * Provides the shared helpers for the metadata geoprocessing tools: resource keys and localized
 * strings, install and data-file paths, default output values, and lookups that turn a tool
 * parameter into an IMetadata or a metadata XML file. The parameter helpers share one pattern:
 * they unpack the parameter value, clone it, and try a fixed sequence of sources, returning the
 * first that yields metadata. Lazily filled static fields cache the install directory, the
 * resource manager and three XML data documents for the life of the process. The last three
 * helpers read a file and return its Base64 encoding or a digest, or null when the file is
 * missing.
 */
using System;
using System.IO;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Carto;

using System.Resources;
using System.Reflection;
using System.Threading;
using System.Xml;

using ESRI.ArcGIS.MetadataTranslator;
using ESRI.ArcGIS.MetadataTranslator.Model;


namespace ESRI.ArcGIS.GpMetadataFunctions
{
	class Utils
	{
		/// <summary>
		/// Filled by GetInstallDir on first use. Setting it beforehand makes every install-relative
		/// path use the assigned value instead of the runtime's path.
		/// </summary>
		public static string INSTALL_DIR = null;
		/// <summary>
		/// Suffix for a metadata file kept beside its data; "roads.shp" is paired with
		/// "roads.shp.xml".
		/// </summary>
		public static string EXT_XML = ".xml";

        /// <summary>
        /// One utilities instance is shared by all static helpers that unpack, open or pack GP
        /// values.
        /// </summary>
        static IGPUtilities gpUtilities = new GPUtilitiesClass();

		// Resources
		public const string CATEGORY_TOOLSET = "Metadata Conversions";

		public const string TOOL_NAME_IMPORT_METADATA = "MetadataImporter";
		public const string IDS_IMPORT_METADATA_DESC = "IDS_IMPORT_METADATA_DESC";
		public const string IDS_IMPORT_METADATA_DISP = "IDS_IMPORT_METADATA_DISP";
		public const string IDS_IMPORT_METADATA_PARAM_INPUT = "IDS_IMPORT_METADATA_PARAM_INPUT";
		public const string IDS_IMPORT_METADATA_PARAM_TARGET = "IDS_IMPORT_METADATA_PARAM_TARGET";
		public const string IDS_IMPORT_METADATA_PARAM_OUTPUT = "IDS_IMPORT_METADATA_PARAM_OUTPUT";

		public const string TOOL_NAME_XSLTransform = "XSLTransform";
		public const string IDS_XSLTRANSFORM_DESC = "IDS_XSLTRANSFORM_DESC";
		public const string IDS_XSLTRANSFORM_DISP = "IDS_XSLTRANSFORM_DISP";
		public const string IDS_XSL_PARAM_INPUT = "IDS_XSL_PARAM_INPUT";
		public const string IDS_XSL_PARAM_XSLT = "IDS_XSL_PARAM_XSLT";
		public const string IDS_XSL_PARAM_OUTPUT = "IDS_XSL_PARAM_OUTPUT";
		public const string IDS_XSL_PARAM_XSLTPARAM = "IDS_XSL_PARAM_XSLTPARAM";

		public const string TOOL_NAME_ESRITranslate = "ESRITranslator";
		public const string IDS_ESRITRANSLATE_DESC = "IDS_ESRITRANSLATE_DESC";
		public const string IDS_ESRITRANSLATE_DISP = "IDS_ESRITRANSLATE_DISP";

		public const string IDS_TRANSLATOR_NOT_FOUND = "IDS_TRANSLATOR_NOT_FOUND";
		public const string IDS_XSLT_NOT_FOUND = "IDS_XSLT_NOT_FOUND";
		public const string IDS_TEMPLATE_NOT_FOUND = "IDS_TEMPLATE_NOT_FOUND";
		public const string IDS_XSLT_LOAD = "IDS_XSLT_LOAD";
		public const string IDS_SOURCE_LOAD = "IDS_SOURCE_LOAD";
		public const string IDS_XSLT_TRANSFORM = "IDS_XSLT_TRANSFORM";
		public const string IDS_MODEL_CREATE_ERROR = "IDS_MODEL_CREATE_ERROR";
		public const string IDS_VALIDATION_FAILED = "IDS_VALIDATION_FAILED";
		public const string IDS_TEMPLATE_ERROR = "IDS_TEMPLATE_ERROR";
		public const string IDS_GENERATION_ERROR = "IDS_GENERATION_ERROR";
		public const string IDS_VALIDATION_FAILURE = "IDS_VALIDATION_FAILURE";

		public const string IDS_TRANSLATOR_PARAM_INPUT = "IDS_TRANSLATOR_PARAM_INPUT";
		public const string IDS_TRANSLATOR_PARAM_TRANSLATOR = "IDS_TRANSLATOR_PARAM_TRANSLATOR";
		public const string IDS_TRANSLATOR_PARAM_LOG = "IDS_TRANSLATOR_PARAM_LOG";
		public const string IDS_TRANSLATOR_PARAM_OUTPUT = "IDS_TRANSLATOR_PARAM_OUTPUT";

		public const string TOOL_NAME_AIMSPUBLISH = "MDPublisher";
		public const string IDS_AIMSPUBLISH_DESC = "IDS_AIMSPUBLISH_DESC";
		public const string IDS_AIMSPUBLISH_DISP = "IDS_AIMSPUBLISH_DISP";
		public const string IDS_PUB_PARAM_URL = "IDS_PUB_PARAM_URL";
		public const string IDS_PUB_PARAM_SERVICE = "IDS_PUB_PARAM_SERVICE";
		public const string IDS_PUB_PARAM_USER = "IDS_PUB_PARAM_USER";
		public const string IDS_PUB_PARAM_PASSWORD = "IDS_PUB_PARAM_PASSWORD";
		public const string IDS_PUB_PARAM_PUBLISHER = "IDS_PUB_PARAM_PUBLISHER";
		public const string IDS_PUB_PARAM_OUTPUT = "IDS_PUB_PARAM_OUTPUT";

		public const string TOOL_NAME_MPTranslate = "USGSMPTranslator";
		public const string IDS_USGSMPTRANSLATE_DESC = "IDS_USGSMPTRANSLATE_DESC";
		public const string IDS_USGSMPTRANSLATE_DISP = "IDS_USGSMPTRANSLATE_DISP";

		public const string IDS_MP_NOT_FOUND = "IDS_MP_NOT_FOUND";
		public const string IDS_INSTALLDIR_NOT_FOUND = "IDS_INSTALLDIR_NOT_FOUND";
		public const string IDS_NO_FILE = "IDS_NO_FILE";
		public const string IDS_MP_EXIT_CODE = "IDS_MP_EXIT_CODE";
		public const string IDS_NO_MPXML_KEY = "IDS_NO_MPXML_KEY";
		public const string IDS_MP_RUNNING = "IDS_MP_RUNNING";
		public const string IDS_METADATA_NULL_OR_EMPTY = "IDS_METADATA_NULL_OR_EMPTY";
		public const string IDS_NO_METADATA_SUPPORT = "IDS_NO_METADATA_SUPPORT";

		public const string IDS_MP_PARAM_INPUT = "IDS_MP_PARAM_INPUT";
		public const string IDS_MP_PARAM_CONVERSTION = "IDS_MP_PARAM_CONVERSTION";
		public const string IDS_MP_PARAM_OUTPUT = "IDS_MP_PARAM_OUTPUT";
		public const string IDS_MP_PARAM_ERROR = "IDS_MP_PARAM_ERROR";
		public const string IDS_MP_PARAM_CONFIG = "IDS_MP_PARAM_CONFIG";

		public const string TOOL_NAME_Synchronize = "SynchronizeMetadata";
		public const string IDS_SYNCHRONIZE_DESC = "IDS_SYNCHRONIZE_DESC";
		public const string IDS_SYNCHRONIZE_DISP = "IDS_SYNCHRONIZE_DISP";

		public const string IDS_SYNC_PARAM_INPUT = "IDS_SYNC_PARAM_INPUT";
		public const string IDS_SYNC_PARAM_SYNCTYPE = "IDS_SYNC_PARAM_SYNCTYPE";
		public const string IDS_SYNC_PARAM_OUTPUT = "IDS_SYNC_PARAM_OUTPUT";

		public const string TOOL_NAME_Validate = "XMLSchemaValidator";
		public const string IDS_VALIDATE_DESC = "IDS_VALIDATE_DESC";
		public const string IDS_VALIDATE_DISP = "IDS_VALIDATE_DISP";
		public const string IDS_VALIDATE_PARAM_INPUT = "IDS_VALIDATE_PARAM_INPUT";
		public const string IDS_VALIDATE_PARAM_NSURI = "IDS_VALIDATE_PARAM_NSURI";
		public const string IDS_VALIDATE_PARAM_URL = "IDS_VALIDATE_PARAM_URL";
		public const string IDS_VALIDATE_PARAM_OUTPUT = "IDS_VALIDATE_PARAM_OUTPUT";

		/// <summary>
		/// Created on the first GetResString call and reused afterwards.
		/// </summary>
		private static ResourceManager resourceManager;

		/// <summary>
		/// Builds a path in the system temp folder that does not yet exist, from a display name,
		/// the tool name and an extension. For example, "roads.shp (Shapefile)" with "MPImporter"
		/// and ".xml" becomes "roads_shp_MPImporter.xml", then "roads_shp_MPImporter1.xml",
		/// "…2.xml" and so on while earlier names exist.
		/// </summary>
		private static string GetTempFile(string functionName, string name, string extension)
		{
			// Filter out the optional format
			int loc = name.IndexOf("(");
			// A "(" at index 0 is not treated as a format suffix, so such a name is kept whole.
			if (0 < loc)
			{
				name = name.Substring(0, loc);
			}

			// Replace any invalid characters
			name = name.Replace(".", "_");
			name = name.Replace(":", "_");
			name = name.Replace("?", "_");
			name = name.Replace("\\", "_");
			name = name.Replace("/", "_");
			name = name.Replace("\"", "_");
			name = name.Replace("<", "_");
			name = name.Replace(">", "_");
			name = name.Replace("|", "_");
			name = name.Replace("*", "_");
			// Spaces are removed rather than replaced, so "my roads" becomes "myroads".
			name = name.Replace(" ", "");

            string path = System.IO.Path.GetTempPath();
            string filename = path + name + "_" + functionName + extension;
			// Existence is checked but no file is created, so the name is only free at the time of
			// the check.
			if (File.Exists(filename))
			{
				int n = 1;
				filename = path + name + "_" + functionName + (n) + extension;
				while (File.Exists(filename))
				{
					n++;
					filename = path + name + "_" + functionName + (n) + extension;
				}
			}
			return filename;
		}

		/// <summary>
		/// Packs a default output into outputParam. When the standard default would land inside a
		/// database, it is replaced by a unique temp file named after the input.
		/// </summary>
		public static void GenerateDefaultOutputValue(IGPEnvironmentManager envMgr, string functionname, IGPParameter outputParam, IGPValue inputValue, string fileExtension)
		{
			// Note: Not using the suggested base implementation as it results in a template like '<scratch.gdb>/<scratch>_MPImporter'
			// where the 'scratch' name is surrounded by '<' and '>'
			IGPValue defOutputValue = gpUtilities.GenerateDefaultOutputValue(envMgr, functionname, outputParam, inputValue, fileExtension, 0);

			string str = defOutputValue.GetAsText();
			// ".sde", ".gdb", ".mdb" and ".gds" must appear after the first character, while the
			// two connection folder names must start the text.
			if (0 < str.IndexOf(".sde", StringComparison.OrdinalIgnoreCase) ||
				0 < str.IndexOf(".gdb", StringComparison.OrdinalIgnoreCase) ||
				0 < str.IndexOf(".mdb", StringComparison.OrdinalIgnoreCase) ||
				0 < str.IndexOf(".gds", StringComparison.OrdinalIgnoreCase) ||
				str.IndexOf("Database Connections", StringComparison.OrdinalIgnoreCase) == 0 ||
				str.IndexOf("Database Servers", StringComparison.OrdinalIgnoreCase) == 0)
			{
				// Get the name of the input value and strip off any parent directory info
                // It is actually an overwrite as we are using the same name with an different extension
				string name = inputValue.GetAsText();
				// "C:\data\roads.shp" becomes "roads.shp"; a name with no backslash is used whole.
				int loc = name.LastIndexOf('\\');
				if (0 <= loc)
				{
					name = name.Substring(loc + 1);
				}

				// Get the temporary filename
				string filename = GetTempFile(functionname, name, "." + fileExtension);
				defOutputValue.SetAsText(filename);
			}

			// Runs on both branches, so outputParam always receives either the standard default or
			// the temp file path.
			gpUtilities.PackGPValue(defOutputValue, outputParam);
		}

		/// <summary>
		/// If file is specified only as the name of the file and not relative to a directory
		/// we assume it lives in the installation directory, under 'Metadata\\Translator'
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static string GetAbsolutePath(string file)
		{
			// The concatenation inserts no separator, so the result is only well formed when the
			// install directory ends with one. For example, "a.xml" becomes the install directory
			// followed by "Metadata\Translator\a.xml".
			if (!Path.IsPathRooted(file))
			{
				return GetInstallDir() + @"Metadata\Translator\" + file;
			}

			return file;
		}

		/// <summary>
		/// If configFile is null, we return install directory for Translator, if not
		/// we return the path to the config from the parameter
		/// </summary>
		public static string GetWorkingPath(string configFile)
		{
			// Only null selects the install folder; an empty string is passed to
			// Path.GetDirectoryName.
			if (configFile != null)
			{
				return Path.GetDirectoryName(configFile);
			}
			// Unlike GetAbsolutePath, this path has no trailing separator.
			return GetInstallDir() + @"Metadata\Translator";
		}

		/// <summary>
		/// Builds a composite type so the input parameter accepts either a data element or a layer.
		/// </summary>
		public static IGPDataType GetInputMetadataDataType()
		{
			IGPCompositeDataType compositeDataType = new GPCompositeDataType();

			IGPDataType dataType = new DETypeClass();
			IGPDataType layerType = new GPLayerTypeClass();

			compositeDataType.AddDataType(dataType);
			compositeDataType.AddDataType(layerType);

			return (IGPDataType)compositeDataType;
		}

		/// <summary>
		/// Returns the string for key in the current thread's UI culture. ResourceManager.GetString
		/// returns null for a key not in the resources.
		/// </summary>
		public static string GetResString(string key)
		{
			if (resourceManager == null)
			{
                Assembly gpHelp = Assembly.GetExecutingAssembly();
                resourceManager = new ResourceManager("ESRI.Metadata.Translator.GP.Resource", gpHelp);
			}

			return resourceManager.GetString(key, System.Threading.Thread.CurrentThread.CurrentUICulture);
		}

		/// <summary>
		/// Reads the active ArcGIS runtime's path once and caches it in INSTALL_DIR.
		/// </summary>
		public static string GetInstallDir()
		{
			if (INSTALL_DIR == null)
			{
				RuntimeInfo runtime = RuntimeManager.ActiveRuntime;
				INSTALL_DIR = runtime.Path;
			}
			return INSTALL_DIR;
		}

		public const string EmptyString = "";

		/// <summary>
		/// Each is loaded on the first read of its property below and then kept.
		/// </summary>
		private static XmlDocument xsltLocationDoc;
		private static XmlDocument resourceOverrideDoc;
		private static XmlDocument esriMetadataStringDoc;

		/// <summary>
		/// The folder of the library's own data files: the lookup paths, the resource override
		/// strings and the metadata string table.
		/// </summary>
		public static string GetResourcesInstalldir()
		{
			// CodeBase is where the library was loaded from, even when the loader runs a shadow copy.
			return Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "Data");
		}

		/// <summary>
		/// Loads a file from the Data folder. A null XmlResolver stops the document from fetching
		/// external DTDs or entities while loading, and a missing or malformed file throws.
		/// </summary>
		private static XmlDocument LoadResourceDoc(string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(Path.Combine(GetResourcesInstalldir(), name));
			return doc;
		}

		/// <summary>
		/// The ?? assignment caches only after a successful load; if loading throws, the field
		/// stays null and the next access tries again.
		/// </summary>
		public static XmlDocument XsltLocationDoc
		{
			get { return xsltLocationDoc ?? (xsltLocationDoc = LoadResourceDoc("XSLTransformationLocations.xml")); }
		}

		public static XmlDocument ResourceOverrideDoc
		{
			get { return resourceOverrideDoc ?? (resourceOverrideDoc = LoadResourceDoc("XsltResources.xml")); }
		}

		public static XmlDocument EsriMetadataStringDoc
		{
			get { return esriMetadataStringDoc ?? (esriMetadataStringDoc = LoadResourceDoc("MetadataStrings.xml")); }
		}

		/// <summary>
		/// Returns the name object itself when it also implements IMetadata; any other name,
		/// including null, gives null.
		/// </summary>
		public static IMetadata GetMetadataFromName(IName name)
		{
			if (name is IMetadata)
			{
				return name as IMetadata;
			}

			return null;
		}

		/// <summary>
		/// Install-relative path to the stylesheet, built like GetAbsolutePath without a separator.
		/// </summary>
		public static string GetIdentityXSL()
		{
			return GetInstallDir() + @"Metadata\Stylesheets\_MPXML2.xsl";
		}

		/// <summary>
		/// Tries, in order: a layer's data source name, an opened object with a non-null metadata
		/// property set, the data element's name object, its Gx object, a ".xml" file beside the
		/// data, and finally the input text as a file. An error message is added to pValidateMsgs
		/// only when every step fails.
		/// </summary>
		public static IMetadata GetIMetadataFromParameter(IGPParameter pGPParameter, IGPMessages pValidateMsgs)
		{
			IGPValue pInputValue = gpUtilities.UnpackGPValue(pGPParameter);
			// Probing works on a clone, so opening the value does not change the parameter's own
			// value.
			IClone clone = (IClone)pInputValue;
			IGPValue pClonedInput = (IGPValue)clone.Clone();

			// First check for layer
			if (pClonedInput is IGPLayer || pClonedInput is IDELayer)
			{
				// A layer that opens as an IDataLayer ends the search here, even if its data
				// source name is not IMetadata and null is returned.
				object pTempObject = ((IGPUtilities2)gpUtilities).Open(pClonedInput);
				if (pTempObject is IDataLayer)
				{
					IDataLayer pDataLayer = pTempObject as IDataLayer;
					IName name = pDataLayer.DataSourceName;
					return Utils.GetMetadataFromName(name);
				}
			}

			// Second new way check for 10.1 IMetadata
			// Here we test to see if the client requested
			// metadata.  Client will not get much in 
			// the way on data if requested. Only path and UI name
			// if they request metadata they will get something back.
			object pClonedObject = ((IGPUtilities2)gpUtilities).Open(pClonedInput);
			// An IMetadata whose Metadata property set is null is not accepted; the later steps
			// are tried instead.
			if (pClonedObject is IMetadata)
			{
				IMetadata pTempMetadata = pClonedObject as IMetadata;
				IPropertySet pPropSet = pTempMetadata.Metadata;
				if (pPropSet != null)
				{
					return pTempMetadata;
				} // else fall through to try other things
			}

			// Third, examine as data element next, test for metadata
			if (pClonedInput is IDataElement)
			{
                IName pTempName = ((IGPUtilities2)gpUtilities).GetNameObject(pClonedInput as IDataElement);
                IMetadata metadata = Utils.GetMetadataFromName(pTempName);
				if (metadata != null)
				{
					return metadata;
				} // else fall through to try other things

				// Failures from GetGxObject are ignored so the file-based steps below still run.
				try
				{
					object pGxObject = gpUtilities.GetGxObject(pClonedInput as IDataElement);
					if (pGxObject != null)
					{
                        if (pGxObject is IMetadata)
						{
							return pGxObject as IMetadata;
						}
					}
				}
				catch { }
			}

			// Fourth, look for a metadata file beside the data
			string sFileName = pClonedInput.GetAsText();
			// Both the data file and its sidecar must exist.
			if (sFileName != null && File.Exists(sFileName) && File.Exists(sFileName + EXT_XML))
			{
				// The parsed document is discarded. Loading it makes malformed XML throw here
				// rather than return a FileMetadata.
				XmlDocument pXmlDoc = new XmlDocument();
				pXmlDoc.XmlResolver = null;
				pXmlDoc.Load(sFileName + EXT_XML);
				return new FileMetadata(sFileName + EXT_XML);
			}

			// Last, the input may be the metadata file itself
			string sXmlFileName = pClonedInput.GetAsText();
			// Reached when the input text is an existing file with no sidecar, or any path that
			// exists, so a plain XML file is read as metadata.
			if (sXmlFileName != null && File.Exists(sXmlFileName))
			{
				XmlDocument pXmlDoc = new XmlDocument();
				pXmlDoc.XmlResolver = null;
				pXmlDoc.Load(sXmlFileName);
				return new FileMetadata(sXmlFileName);
			}

			// The message is added without a null check, so pValidateMsgs must not be null when
			// this step is reached.
			IGPMessage msg = new GPMessageClass();
			msg.Description = "Unable to obtain IMetadata from: " + pClonedInput.GetAsText();
			msg.Type = esriGPMessageType.esriGPMessageTypeError;
			pValidateMsgs.Add(msg);

			return null;
		}

		/// <summary>
		/// Uses ExtractMetadata with the final file step enabled, and reports failure through
		/// pValidateMsgs.
		/// </summary>
		public static IMetadata GetMetadataFromParameter(IGPParameter pGPParameter, IGPMessages pValidateMsgs)
		{
			IGPValue pInputValue = gpUtilities.UnpackGPValue(pGPParameter);
			IClone clone = (IClone)pInputValue;
			IGPValue pClonedInput = (IGPValue)clone.Clone();

			try
			{
				// A throwing lookup adds the exception's message and then also the general message
				// below, so one failure can produce two errors.
				IMetadata metadata = Utils.ExtractMetadata(pClonedInput, true);
				if (metadata != null)
				{
					return metadata;
				}
			}
			catch (System.Exception e)
			{
				IGPMessage msg = new GPMessageClass();
				msg.Description = "Unable to obtain IMetadata from: " + pClonedInput.GetAsText() + "; " + e.Message;
				msg.Type = esriGPMessageType.esriGPMessageTypeError;
				pValidateMsgs.Add(msg);
			}

			IGPMessage gpmsg = new GPMessageClass();
			gpmsg.Description = "Unable to obtain IMetadata from: " + pClonedInput.GetAsText();
			gpmsg.Type = esriGPMessageType.esriGPMessageTypeError;
			pValidateMsgs.Add(gpmsg);

			return null;
		}

		/// <summary>
		/// Unlike GetIMetadataFromParameter, this checks the sidecar file first, adds no messages,
		/// and lets exceptions propagate. generateFile enables the final step that reads the input
		/// text itself as an XML file.
		/// </summary>
		public static IMetadata ExtractMetadata(IGPValue pOutputValue, bool generateFile)
		{
			// First check filename
			string filename = pOutputValue.GetAsText();
			// The sidecar is only used when the data file itself also exists.
			if (filename != null && File.Exists(filename))
			{
				if (File.Exists(filename + EXT_XML))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(filename + EXT_XML);
					return new FileMetadata(filename + EXT_XML);
				}
			}

			// Second check to see if we have a layer
			if (pOutputValue is IGPLayer || pOutputValue is IDELayer)
			{
				// As above, a layer that opens as an IDataLayer returns here, possibly with null.
				object pTempObject = ((IGPUtilities2)gpUtilities).Open(pOutputValue);
				if (pTempObject is IDataLayer)
				{
					IDataLayer pDataLayer = pTempObject as IDataLayer;
					IName name = pDataLayer.DataSourceName;
					return Utils.GetMetadataFromName(name);
				}
			}

			// Third new way check for 10.1 IMetadata
			// Here we test to see if the client requested
			// metadata.  Client will not get much in 
			// the way on data if requested. Only path and UI name
			// if they request metadata they will get something back.
			object pClonedObject = ((IGPUtilities2)gpUtilities).Open(pOutputValue);
			if (pClonedObject is IMetadata)
			{
				IMetadata pTempMetadata = pClonedObject as IMetadata;
				IPropertySet pPropSet = pTempMetadata.Metadata;
				if (pPropSet != null)
				{
					return pTempMetadata;
				} // else fall through to try other things
			}

			if (pOutputValue is IDataElement)
			{
				IName name = ((IGPUtilities2)gpUtilities).GetNameObject(pOutputValue as IDataElement);
				IMetadata metadata = GetMetadataFromName(name);
				if (metadata != null)
				{
					return metadata;
				}
			}

			// When false, an input that is only an XML file yields null.
			if (generateFile)
			{
				// Name may have a suffix so check for file existence!
				string sFileName = pOutputValue.GetAsText();
				if (sFileName != null && File.Exists(sFileName))
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(sFileName);
					return new FileMetadata(sFileName);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns a path to an XML file holding the input's metadata: the input path itself when
		/// it is an existing file with no IMetadata, or a temp file written from the metadata XML.
		/// Returns null on the error paths, and also when bGenFile is false, since tempFileName is
		/// then never set.
		/// </summary>
		public static string GenerateInputMetadataFile(IGPParameter pGPParameter, IGPMessages pValidateMsgs, bool bGenFile, string xsl)
		{
			IGPValue pInputValue = gpUtilities.UnpackGPValue(pGPParameter);
			IClone clone = (IClone)pInputValue;
			IGPValue pClonedInput = (IGPValue)clone.Clone();

			// File-only fallback is disabled here because a plain existing file is returned
			// directly just below.
			IMetadata pIMet = ExtractMetadata(pClonedInput, false);

			string tempFileName = null;

			// A null pIMet with an existing file returns the path unchanged, without writing any
			// copy.
			if (pIMet == null)
			{
				string filename = pClonedInput.GetAsText();
				if (filename != null && File.Exists(filename))
				{
					return filename;
				}
			}
			

			if (pIMet != null)
			{
				IPropertySet pPropSet = pIMet.Metadata;
				if (pPropSet is IXmlPropertySet2)
				{
					IXmlPropertySet2 pXmlProp = pPropSet as IXmlPropertySet2;
					// "/" requests the whole metadata document as one XML string.
					string pXml = pXmlProp.GetXml("/");

					// If pValidateMsgs is null, nothing is reported and the method falls through
					// to return null.
					if (pXml == null || pXml.Length == 0)
					{
						if (pValidateMsgs != null)
						{
							IGPMessage msg = new GPMessageClass();
							msg.Description = Utils.GetResString(Utils.IDS_METADATA_NULL_OR_EMPTY);
							msg.Type = esriGPMessageType.esriGPMessageTypeError;
							pValidateMsgs.Add(msg);
							return null;
						}
					}
					else
					{
						if (bGenFile)
						{
							// The temp name is fixed, so each call overwrites the file from the
							// previous call.
							tempFileName = System.IO.Path.GetTempPath() + "translator_source.xml";

							try
							{
								// With a stylesheet, the file holds the transform output; without
								// one, it holds the metadata XML parsed and saved unchanged.
								if (xsl != null)
								{
									//transform doc with pIMetProp.getXml.
									if (System.IO.File.Exists(xsl))
									{
										//apply identity style sheet to source.
										XmlDocument sourceDoc = new XmlDocument();
										sourceDoc.XmlResolver = null;
										sourceDoc.LoadXml(pXml);
										System.Xml.Xsl.XslCompiledTransform transform = new System.Xml.Xsl.XslCompiledTransform();
										transform.Load(xsl);

										TextWriter tw = new StreamWriter(tempFileName);
										// The transform result is written instead of the raw XML.
										using (XmlWriter writer = new XmlTextWriter(tw))
										{
											// Runs with an empty argument list, so the
											// stylesheet's parameters keep their defaults.
											transform.Transform(sourceDoc, new System.Xml.Xsl.XsltArgumentList(), writer);
										}

									}
									else
									{
										IGPMessage msg = new GPMessageClass();
										msg.Description = "XSL parameter was null!";
										msg.Type = esriGPMessageType.esriGPMessageTypeError;
										pValidateMsgs.Add(msg);
										return null;
									}
								}
								else
								{
									XmlDocument sourceDoc = new XmlDocument();
									sourceDoc.XmlResolver = null;
									sourceDoc.LoadXml(pXml);
									sourceDoc.Save(tempFileName);
								}
							}
							catch (XmlException e)
							{
								// Only XmlException is handled here. Errors loading or compiling
								// the stylesheet, or file I/O errors, propagate to the caller.
								IGPMessage msg = new GPMessageClass();
								msg.Description = e.Message + "\n" + (e.InnerException != null ? e.InnerException.Message : "");
								msg.Type = esriGPMessageType.esriGPMessageTypeError;
								if (pValidateMsgs != null)
									pValidateMsgs.Add(msg);
								return null;
							}
						}
					}
				}
				else
				{
					// Metadata exists but does not expose its XML as IXmlPropertySet2, so no file
					// can be produced.
					if (pValidateMsgs != null)
					{
						IGPMessage msg = new GPMessageClass();
						msg.Description = Utils.GetResString(Utils.IDS_NO_METADATA_SUPPORT);
						msg.Type = esriGPMessageType.esriGPMessageTypeError;
						pValidateMsgs.Add(msg);
						return null;
					}
				}
			}
			else
			{
				if (pValidateMsgs != null)
				{
					IGPMessage msg = new GPMessageClass();
					msg.Description = Utils.GetResString(Utils.IDS_NO_METADATA_SUPPORT);
					msg.Type = esriGPMessageType.esriGPMessageTypeError;
					pValidateMsgs.Add(msg);
					return null;
				}
			}

			// Holds the temp path only when bGenFile was true and writing succeeded; otherwise it
			// is null.
			return tempFileName;
		}


		/// <summary>
		/// Reads the file as text and re-encodes it as UTF-8 before Base64, so the output can
		/// differ from the raw bytes. Missing files give null.
		/// </summary>
		public static string ExtractBase64FromTextFile(string filename)
		{
			if (!File.Exists(filename))
			{
				return null;
			}

			string base64 = null;

			// Get contents
			TextReader tr = new StreamReader(filename);
			string doc = tr.ReadToEnd();
			tr.Close();

			// Convert file to bytes then to base64
			byte[] fileData = System.Text.Encoding.UTF8.GetBytes(doc);
			// InsertLineBreaks puts a line break after every 76 encoded characters.
			base64 = Convert.ToBase64String(fileData, Base64FormattingOptions.InsertLineBreaks);

			return base64;
		}

		/// <summary>
		/// Returns null for a missing file; otherwise the digest is computed from the file's text
		/// contents rather than from its raw bytes.
		/// </summary>
		public static string ExtractMD5DigestFromFile(string filename)
		{
			if (!File.Exists(filename))
			{
				return null;
			}

			string contents = File.ReadAllText(filename);
			return MD5.GenerateDigest(contents);
		}

		/// <summary>
		/// Encodes the file's raw bytes unchanged, unlike the text variant, and returns null for a
		/// missing file.
		/// </summary>
		public static string ExtractBase64FromBinaryFile(string filename)
		{
			if (!File.Exists(filename))
			{
				return null;
			}

			string base64 = null;

			// Open file
			FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
			MemoryStream memoryStream = new MemoryStream();
			// 512 bytes is just the copy chunk size; any file length is handled because each write
			// uses the count actually read.
			byte[] buffer = new byte[512];
			int byteCount = -1;

			// Write stream to the other stream as buffer
			while ((byteCount = fileStream.Read(buffer, 0, buffer.Length)) != 0)
			{
				// Read returns 0 only at end of file, which ends the loop.
				memoryStream.Write(buffer, 0, byteCount);
			}

			// Close stream
			fileStream.Close();

			// Convert to byte buffer
			byte[] fileData = memoryStream.ToArray();
			// InsertLineBreaks puts a line break after every 76 encoded characters, as in the text
			// variant.
			base64 = Convert.ToBase64String(fileData, Base64FormattingOptions.InsertLineBreaks);

			return base64;
		}
	}
}
