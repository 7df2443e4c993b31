/*
 * A geoprocessing tool that applies an XSLT stylesheet to a metadata document and writes the
 * result as a UTF-8 XML file. CreateParameters defines four parameters: source, stylesheet,
 * output, and an optional stylesheet parameter. Validate and Execute both check the supplied
 * values against those definitions. Validate also fills in a default output path when only the
 * source is set. Execute resolves the source to a metadata file and transforms it into an
 * in-memory document. It then replaces resource-string placeholders in the text nodes and saves
 * the result. Failures are reported as error messages in the tool's message list rather than
 * thrown.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.DataSourcesFile;
using System.Xml;
using System.Xml.Xsl;
using System.IO;



namespace ESRI.ArcGIS.GpMetadataFunctions
{
    /// <summary>
    /// The fixed Guid is the COM class id, and ComVisible exposes the class to COM so the
    /// geoprocessing framework can create it by that id.
    /// </summary>
    [Guid("552FCEAA-8F69-11DA-8BDE-F66BAD1E3F3A")]
    [ComVisible(true)]
    public class XSLTranslator : IGPFunction, IGPToolBackground
    {
		#region Private Members

        /// <summary>
        /// Returned through HelpContext and HelpFile; METADATA_FILE below is returned through
        /// MetadataFile.
        /// </summary>
        private const int HELP_CONTEXT = 2070004;
        private const string HELP_FILE = "ArcInfoMain.chm";
        private const string METADATA_FILE = @"xsltransform_conversion.xml";

        /// <summary>
        /// Validate passes this name and the xml extension to Utils.GenerateDefaultOutputValue when
        /// building a default output path.
        /// </summary>
        private const string DEFAULT_OUTPUT_FUNCTIONNAME = "xslttransformation";
        private const string OUTPUT_FILE_EXTENSION = "xml";

        /// <summary>
        /// Each index must match the position at which CreateParameters adds that parameter,
        /// because Validate and Execute read values by index from paramvalues.
        /// </summary>
        private const string PARAM_NAME_INPUT = "source";
        private const int PARAM_NAME_INPUT_INDEX = 0;
        private const string PARAM_NAME_XSLT = "xslt";
        private const int PARAM_NAME_XSLT_INDEX = 1;
        private const string PARAM_NAME_OUTPUT = "output";
        private const int PARAM_NAME_OUTPUT_INDEX = 2;
        private const string PARAM_NAME_XSLTPARAM = "xsltparam";
        private const int PARAM_NAME_XSLTPARAM_INDEX = 3;

        /// <summary>
        /// One utilities object per tool instance, used both to validate parameters and to unpack
        /// their values.
        /// </summary>
        private IGPUtilities gpUtilities = new GPUtilitiesClass();

		#endregion

		#region Constructor

		public XSLTranslator()
		{
		}

		#endregion

		#region IGPFunction Members
        /// <summary>
        /// A new array is built on every call, so ParameterInfo, Validate and Execute each get
        /// their own fresh parameter definitions to check values against.
        /// </summary>
        private static IArray CreateParameters()
        {
            IArray parameters = new ArrayClass();
            IGPParameterEdit paramEdit = null;

            /// Source metadata file.
            paramEdit = new GPParameterClass();
            paramEdit.DataType = Utils.GetInputMetadataDataType(); 
            paramEdit.Value = new DEFileClass();
            paramEdit.Name = PARAM_NAME_INPUT;
            paramEdit.DisplayName = Utils.GetResString("IDS_XSL_PARAM_INPUT");
            paramEdit.Enabled = true;
            paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput; 
            paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
            parameters.Add(paramEdit);

            /// the XSLT file.
            paramEdit = new GPParameterClass();
            paramEdit.DataType = new DEFileTypeClass();
            paramEdit.Value = new DEFileClass();
            paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
            paramEdit.DisplayName = Utils.GetResString("IDS_XSL_PARAM_XSLT");
            paramEdit.Enabled = true;
            paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
            paramEdit.Name = PARAM_NAME_XSLT;
            paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
            parameters.Add(paramEdit);

            /// Output file.
            paramEdit = new GPParameterClass();
            paramEdit.DataType = new DEFileTypeClass();
            paramEdit.Value = new DEFileClass();
            paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
            paramEdit.DisplayName = Utils.GetResString("IDS_XSL_PARAM_OUTPUT");
            paramEdit.Enabled = true;
            paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
            paramEdit.Name = PARAM_NAME_OUTPUT;
            paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
            parameters.Add(paramEdit);

            /// A XSLT parameter.
            paramEdit = new GPParameterClass();
            // The composite type accepts either a string or a file. Execute reads the value with
            // GetAsText, so either form reaches the stylesheet as text.
            IGPCompositeDataType compositeType = new GPCompositeDataTypeClass();
            IGPDataType stringType = new GPStringTypeClass();
            IGPDataType fileType = new DEFileTypeClass();
            compositeType.AddDataType(stringType);
            compositeType.AddDataType(fileType);
            paramEdit.DataType = (IGPDataType)compositeType;
            paramEdit.Value = new GPStringClass();
            paramEdit.Name = PARAM_NAME_XSLTPARAM;
            paramEdit.DisplayName = Utils.GetResString("IDS_XSL_PARAM_XSLTPARAM");
            paramEdit.Enabled = true;
            paramEdit.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
            // Optional, so it may be left unset; Execute replaces a null text value with an empty
            // string.
            paramEdit.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
            parameters.Add(paramEdit);

            return parameters;
        }
        #region IGPFunction Members

        /// <summary>
        /// Always reports false and ignores assignments.
        /// </summary>
        public bool CanRunInBackground
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public IArray ParameterInfo
        {
            get { return CreateParameters(); }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // The first validation pass runs whether or not updateValues is set, and its messages
            // are returned unless the update branch below replaces them.
            IGPMessages gpMessages = gpUtilities.InternalValidate(CreateParameters(), paramvalues, updateValues, true, envMgr);

            if (updateValues)
            {
                IGPParameterEdit paramEdit = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_INPUT_INDEX);
                IGPValue inValue = gpUtilities.UnpackGPValue(paramEdit);

                string inLocValS = inValue.GetAsText();
                // A default output is only generated once the source has text. For example, if the
                // source is set and the output is blank, the output receives a name derived from
                // the source, the "xslttransformation" name and the "xml" extension.
                if (inLocValS != null && 0 < inLocValS.Length )
                {
                    IGPParameterEdit paramEditOut = (IGPParameterEdit)paramvalues.get_Element(PARAM_NAME_OUTPUT_INDEX);
                    string outLocValS = gpUtilities.UnpackGPValue(paramEditOut).GetAsText();

                    if (outLocValS == null || outLocValS.Length == 0)
                    {
                        Utils.GenerateDefaultOutputValue(envMgr, DEFAULT_OUTPUT_FUNCTIONNAME, (IGPParameter)paramEditOut, inValue, OUTPUT_FILE_EXTENSION);
                    }
                }

                // Validation runs again so the returned messages reflect the output value that may
                // just have been generated.
                gpMessages = gpUtilities.InternalValidate(CreateParameters(), paramvalues, updateValues, true, envMgr);
            }

            return gpMessages;
        }

        #endregion

        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages messages)
        {
            IGPMessage message = null;
            IGPMessages internalValidateMsgs = null;
            // Here updateValues is false, so Execute only checks the values and never alters them.
            internalValidateMsgs = gpUtilities.InternalValidate(CreateParameters(), paramvalues, false, false, envMgr);
            message = (IGPMessage)internalValidateMsgs;
            if (message.IsError())
            {
                messages.Add(message);
                return;
            }

            string metFile = null;
            string outFile = null;
            string xsltFile = null;
            string xsltParam = null;
            IGPParameter gpParameter = null;
            IGPValue gpValue = null;

            /// Input file.
            gpParameter = (IGPParameter)paramvalues.get_Element(PARAM_NAME_INPUT_INDEX);
            // Turns the source parameter into a metadata file path, which inDoc loads further
            // down.
            metFile = Utils.GenerateInputMetadataFile(gpParameter, internalValidateMsgs, true, null);
            if (message.IsError())
            {
                messages.Add(message);
                return;
            }

            /// Style sheet file.
            gpParameter = (IGPParameter)paramvalues.get_Element(PARAM_NAME_XSLT_INDEX);
            gpValue = gpUtilities.UnpackGPValue(gpParameter);
            xsltFile = gpValue.GetAsText();

            /// Output file.
            gpParameter = (IGPParameter)paramvalues.get_Element(PARAM_NAME_OUTPUT_INDEX);
            gpValue = gpUtilities.UnpackGPValue(gpParameter);
            outFile = gpValue.GetAsText();

            /// XSLT parameter file
            gpParameter = (IGPParameter)paramvalues.get_Element(PARAM_NAME_XSLTPARAM_INDEX);
            gpValue = gpUtilities.UnpackGPValue(gpParameter);
            xsltParam = gpValue.GetAsText();
            // AddParam below always receives a string, even when the optional parameter was left
            // empty.
            if (xsltParam == null)
                xsltParam = "";


            // The stylesheet must exist as a local file path. A missing file produces this
            // specific message instead of a load failure.
            if (!System.IO.File.Exists(xsltFile))
            {
                IGPMessage gpMessage = new GPMessageClass();
                gpMessage.Description = string.Format(Utils.GetResString("IDS_XSLT_NOT_FOUND"), xsltFile);
                gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
                messages.Add(gpMessage);
                return;
            }

            /// Load the style sheet
            XslCompiledTransform xfrm = null;
            try
            {
                xfrm = new XslCompiledTransform();
                // The two true arguments enable the XSLT document() function and embedded script
                // blocks in the stylesheet.
                XsltSettings settings = new XsltSettings(true, true);
                // The resolver lets the stylesheet's includes and imports be resolved relative to
                // its own location.
                xfrm.Load(xsltFile, settings, new XmlUrlResolver());
            }
            catch (Exception xmlEx)
            {
                IGPMessage gpMessage = new GPMessageClass();
                gpMessage.Description = string.Format(Utils.GetResString("IDS_XSLT_LOAD"), xsltFile, xmlEx.Message);
                gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
                messages.Add(gpMessage);
                return;
            }

            /// Load the metadata document
            XmlDocument inDoc = null;
            try
            {
                inDoc = new XmlDocument();
                // With no resolver, loading the input does not fetch external DTDs or entities.
                inDoc.XmlResolver = null;
                inDoc.Load(metFile);
            }
            catch (XmlException xmlEx)
            {
                IGPMessage gpMessage = new GPMessageClass();
                gpMessage.Description = string.Format(Utils.GetResString("IDS_SOURCE_LOAD"), metFile, xmlEx.Message);
                gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
                messages.Add(gpMessage);
                return;
            }

            /// Set the output
            FileStream xsltOutStream = new FileStream(outFile, FileMode.Create, FileAccess.Write);
            // The writer settings are cloned from the stylesheet's xsl:output settings, then the
            // encoding is forced to UTF-8 whatever the stylesheet declares.
            XmlWriterSettings wrtSettings = xfrm.OutputSettings.Clone();
            wrtSettings.Encoding = UTF8Encoding.UTF8;
            XmlWriter xsltOut = XmlWriter.Create(xsltOutStream, wrtSettings);
            try
            {
                /// Set the parameters and extension objects
                XsltArgumentList args = new XsltArgumentList();
                // The stylesheet reads this value as a top-level parameter named gpparam with no
                // namespace.
                args.AddParam("gpparam", "", xsltParam);
                // The same extension class is bound under two namespace URIs, so the stylesheet
                // can call its public static methods under either prefix.
                args.AddExtensionObject("http://www.esri.com/metadata/", new XsltExtFunctions());
                args.AddExtensionObject("http://www.esri.com/metadata/res/", new XsltExtFunctions());

                /// We cannot transform directly to xsltOut using Transformation(inDoc, args, xsltOut)
                /// because the transformed document needs to be modified before exported to xsltOut stream.
                XmlDocument xsltOutDoc = new XmlDocument();
                // The transform writes into an in-memory document. Disposing the writer at the end
                // of the using block completes that document before substitution reads it.
                using (XmlWriter writer = xsltOutDoc.CreateNavigator().AppendChild())
                {
                    xfrm.Transform(inDoc, args, writer);
                }

                /// Substitute all string resources values
                XsltExtFunctions.SubstituteXsltResourceStrings(xsltOutDoc);

                xsltOutDoc.Save(xsltOut);
            }
            catch (Exception exception)
            {
                IGPMessage gpMessage = new GPMessageClass();
                gpMessage.Description = string.Format(Utils.GetResString("IDS_XSLT_TRANSFORM"), xsltFile, exception.Message);
                gpMessage.Type = esriGPMessageType.esriGPMessageTypeError;
                messages.Add(gpMessage);
                xsltOutStream.Close();
                return;
            }

            xsltOutStream.Close();
        }

        /// <summary>
        /// Tool's internal name, as opposed to the localized DisplayName below.
        /// </summary>
        public string Name
        {
            get { return "XSLTransform"; }
        }

        public string DisplayName
        {
            get { return Utils.GetResString("IDS_XSLTRANSFORM_DISP"); }
        }

        public IName FullName
        {
            get
            {
                // The name object comes from the factory entry for the XSL transform utility, so
                // it stays consistent with the names the factory hands out.
                MetadataToolsFactory metFactory = new MetadataToolsFactory();
                IName functionName = (IName)metFactory.CreateGPFunctionNames((int)enumMetadataUtility.utilXSLTransform);

                return functionName;
            }
        }
        #endregion

        #region IGPFunction Members

        /// <summary>
        /// Always true; this tool has no licence check.
        /// </summary>
        public bool IsLicensed()
        {
            return true;
        }

        /// <summary>
        /// Returns null, so no custom dialog class is named for this tool.
        /// </summary>
        public UID DialogCLSID
        {
            get { return null; }
        }

        public string MetadataFile
        {
            get { return METADATA_FILE; }
        }

        #endregion

        #region IGPFunction Members

        public int HelpContext
        {
            get { return HELP_CONTEXT; }
        }

        public string HelpFile
        {
            get { return HELP_FILE; }
        }
        /// <summary>
        /// No custom renderer is supplied for any parameter.
        /// </summary>
        public object GetRenderer(IGPParameter pParam)
        {
            return null;
        }
        #endregion
    }
}
