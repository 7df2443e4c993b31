/*
 * Geoprocessing tool that copies the full metadata XML of a source item onto a target item, then
 * tries to refresh the target's document info. It declares three parameters: source, target, and a
 * derived output that mirrors the target. Validate copies the target value into the output and
 * then runs standard validation. Execute catches any exception and turns it into an error message.
 * The core routine stops at the first failed check, so the target is only written after every read
 * and null check has passed. The document-info step runs last, and any failure in it is ignored.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;

using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.GpMetadataFunctions
{
    /// <summary>
    /// The class is exposed to COM under this fixed identifier.
    /// </summary>
    [Guid("B581A264-E9CD-11DB-8671-740956D89593")]
    [ComVisible(true)]
    public class ImportMetadata : IGPFunction, IGPToolBackground
    {
        #region Constants
        private const int HELP_CONTEXT = 2070005;
        private const string HELP_FILE = "ArcInfoMain.chm";
        private const string METADATA_FILE = "metadataimporter_conversion.xml";
        private const string PARAM_NAME_INPUT = "source";
        /// <summary>
        /// Each index must match the position at which CreateParameters adds that parameter: source
        /// 0, target 1, output 2.
        /// </summary>
        private const int    PARAM_NAME_INPUT_INDEX = 0;
        private const string PARAM_NAME_TARGET = "target";
        private const int    PARAM_NAME_TARGET_INDEX = 1;
        private const string PARAM_NAME_OUTPUT = "output";
        private const int    PARAM_NAME_OUTPUT_INDEX = 2;
        #endregion

        /// <summary>
        /// Shared by Validate, CopyDerived and _Execute to validate parameters and to pack and
        /// unpack values.
        /// </summary>
        private IGPUtilities gpUtilities = new ESRI.ArcGIS.Geoprocessing.GPUtilitiesClass();

        public ImportMetadata()
        {
        }

        #region Helpers
        /// <summary>
        /// Builds a new parameter array on every call. ParameterInfo, Validate and _Execute each
        /// get their own copy of these definitions to validate against.
        /// </summary>
        private static IArray CreateParameters()
        {
            ESRI.ArcGIS.esriSystem.IArray paramvarray = new ESRI.ArcGIS.esriSystem.ArrayClass();
            ESRI.ArcGIS.Geoprocessing.IGPParameterEdit3 gpInput = null;

            // Input parameter
            gpInput = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
            gpInput.DataType = Utils.GetInputMetadataDataType();
            gpInput.Value = new ESRI.ArcGIS.DataSourcesFile.DEFileClass();
            gpInput.Name = PARAM_NAME_INPUT;
            gpInput.DisplayName = Utils.GetResString("IDS_IMPORT_METADATA_PARAM_INPUT");
            gpInput.Enabled = true;
            gpInput.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
            gpInput.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeRequired;
            paramvarray.Add(gpInput);

            //Target parameter
            ESRI.ArcGIS.Geoprocessing.IGPParameterEdit3 gpParam = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
            gpParam.DataType = Utils.GetInputMetadataDataType();
            gpParam.Value = new ESRI.ArcGIS.DataSourcesFile.DEFileClass();
            gpParam.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
            gpParam.DisplayName = Utils.GetResString("IDS_IMPORT_METADATA_PARAM_TARGET");
            gpParam.Enabled = true;
            gpParam.Name = PARAM_NAME_TARGET;
            gpParam.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeRequired;
            paramvarray.Add(gpParam);

            //Output parameter
            gpParam = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
            gpParam.DataType = Utils.GetInputMetadataDataType();
            gpParam.Value = new ESRI.ArcGIS.DataSourcesFile.DEFileClass();
            gpParam.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionOutput;
            gpParam.DisplayName = Utils.GetResString("IDS_IMPORT_METADATA_PARAM_OUTPUT");
            gpParam.Enabled = true;
            gpParam.Name = PARAM_NAME_OUTPUT;
            // As a derived parameter, the output is not entered by the user. It gets its value
            // from the target, which is declared as its dependency and copied in by CopyDerived.
            gpParam.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeDerived;
            gpParam.AddDependency(PARAM_NAME_TARGET);
            paramvarray.Add(gpParam);

            return paramvarray;
        }
        #endregion

        #region IGPFunction Members
        /// <summary>
        /// Always false. Assignments are ignored.
        /// </summary>
        public bool CanRunInBackground
        {
            get { return false; }
            set { }
        }

        public IArray ParameterInfo
        {
            get
            {
                return CreateParameters();
            }
        }

        public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
        {
            // Runs before validation, so the output parameter already holds the target's value
            // when InternalValidate checks it.
            CopyDerived(paramvalues); //Copy the derived output param to match the input param.

            IGPMessages gpMessages = gpUtilities.InternalValidate(CreateParameters(), paramvalues, updateValues, true, envMgr);

            return gpMessages;
        }
        private void CopyDerived(IArray paramvalues)
        {
            IGPParameter inputParam = (IGPParameter)paramvalues.get_Element(PARAM_NAME_TARGET_INDEX);
            IGPValue inputValue = gpUtilities.UnpackGPValue(inputParam);
            // The output gets a clone, not the target's own value object.
            IGPValue outValue = (inputValue as IClone).Clone() as IGPValue;

            IGPParameter outputParam = (IGPParameter)paramvalues.get_Element(PARAM_NAME_OUTPUT_INDEX);
            gpUtilities.PackGPValue(outValue, outputParam);
        }
        /// <summary>
        /// Any exception from the import becomes one error message holding the exception text, so
        /// the exception is never rethrown to the caller.
        /// </summary>
        public void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages messages)
        {
            try
            {
                _Execute(paramvalues, trackcancel, envMgr, messages);
            }
            catch (Exception ex)
            {
                IGPMessage message;
                message = new GPMessageClass();
                message.Description = ex.Message;
                message.Type = ESRI.ArcGIS.Geodatabase.esriGPMessageType.esriGPMessageTypeError;
                messages.Add(message);
            }
        }

        private void _Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            // Validates without updating values. If the result reports an error, that result is
            // added to the caller's messages and nothing is read or written.
            IGPMessages intMessages = gpUtilities.InternalValidate(CreateParameters(), paramvalues, false, false, envMgr);
            IGPMessage errorMsg = ((IGPMessage)intMessages);
            if (errorMsg.IsError())
            {
                message.Add(errorMsg);
                return;
            }

            // From here on, errorMsg refers to the caller's message list. The checks below can
            // then see errors that the Utils helpers add to it while reading parameters.
            errorMsg = ((IGPMessage)message);

            IGPParameter2 inputParam = null;
            inputParam = (IGPParameter2)paramvalues.get_Element(PARAM_NAME_INPUT_INDEX);
            IMetadata inputMetadata = Utils.GetIMetadataFromParameter(inputParam, message);
            if (errorMsg.IsError())
            {
                return;
            }

            // A null result with no error logged still needs its own error message, so the tool
            // never stops silently.
            if (inputMetadata == null)
            {
                IGPMessage noInputMsg = new GPMessageClass();
                noInputMsg.Description = "Couldn't retrieve metadata for input!";
                noInputMsg.Type = esriGPMessageType.esriGPMessageTypeError;
                message.Add(noInputMsg);
                return;
            }

            // The target is read through a different Utils helper than the source. targetParam
            // keeps the parameter for the document-info step at the end.
            inputParam = (IGPParameter2)paramvalues.get_Element(PARAM_NAME_TARGET_INDEX);
            IGPParameter2 targetParam = inputParam;
            IMetadata outParam = Utils.GetMetadataFromParameter(inputParam, message);
            if (errorMsg.IsError())
            {
                return;
            }

            if (outParam == null)
            {
                IGPMessage noOutputMsg = new GPMessageClass();
                noOutputMsg.Description = "Couldn't retrieve metadata for output!";
                noOutputMsg.Type = esriGPMessageType.esriGPMessageTypeError;
                message.Add(noOutputMsg);
                return;
            }

            IXmlPropertySet2 inputProp = inputMetadata.Metadata as IXmlPropertySet2;

            if (inputProp == null)
            {
                IGPMessage outNullMsg = new GPMessageClass();
                outNullMsg.Description = "Input property set was null!";
                outNullMsg.Type = esriGPMessageType.esriGPMessageTypeError;
                message.Add(outNullMsg);
                return;
            }

            // GetXml("/") reads from the root, so the whole source document is copied. A null or
            // empty document stops the tool before the target is changed.
            string inputMetadataXML = inputProp.GetXml("/");
            if (inputMetadataXML == null || inputMetadataXML.Length == 0)
            {
                IGPMessage noMD = new GPMessageClass();
                noMD.Description = "Metadata XML was null or empty from property set";
                noMD.Type = esriGPMessageType.esriGPMessageTypeError;
                message.Add(noMD);
                return;
            }

            IXmlPropertySet2 outProp = outParam.Metadata as IXmlPropertySet2;
            if (outProp == null)
            {
                IGPMessage outNullMsg = new GPMessageClass();
                outNullMsg.Description = "Output property set was null!";
                outNullMsg.Type = esriGPMessageType.esriGPMessageTypeError;
                message.Add(outNullMsg);
                return;
            }

            // SetXml replaces the target's XML with the full source document. The property set is
            // then handed back to the target through its Metadata setter.
            outProp.SetXml(inputMetadataXML);
            outParam.Metadata = outProp as ESRI.ArcGIS.esriSystem.IPropertySet;

            /* Update the PiT symbology */
            try
            {              
                // The target's text value is passed to the helper together with the new metadata.
                // Every failure in this block is swallowed, including a ProgID that is not found
                // (null type) or an instance that is not an ICartoItemInfoHelper. By this point
                // the metadata copy has already been done.
                IGPValue gpVar = targetParam.Value;

                // Use reflection to work around runtime dependency of GPItemInfoHelper.dll
                Type cartoItemInfoHelperType = System.Type.GetTypeFromProgID("esriSearch.GPItemInfoHelper");
                ICartoItemInfoHelper cartoItemInfoHelper = System.Activator.CreateInstance(cartoItemInfoHelperType) as ICartoItemInfoHelper;
                cartoItemInfoHelper.UpdateDocumentInfo(gpVar.GetAsText(), outParam.Metadata);

            }
            catch (Exception){}
        }
        #endregion

        #region IGPFunction Members
        /// <summary>
        /// Fixed internal tool name. The user-facing name comes from a resource string in
        /// DisplayName.
        /// </summary>
        public string Name
        {
            get { return "MetadataImporter"; }
        }

        public string DisplayName
        {
            get { return Utils.GetResString("IDS_IMPORT_METADATA_DISP"); }
        }

        public IName FullName
        {
            get
            {
                ESRI.ArcGIS.GpMetadataFunctions.MetadataToolsFactory fact = new ESRI.ArcGIS.GpMetadataFunctions.MetadataToolsFactory();
                // Gets the tool's name object from the tools factory, using the import-metadata
                // utility value.
                ESRI.ArcGIS.esriSystem.IName mdIName = (ESRI.ArcGIS.esriSystem.IName)fact.CreateGPFunctionNames((int)enumMetadataUtility.utilImportMetadata);
                 return mdIName;
            }
        }

        /// <summary>
        /// The tool always reports itself as licensed.
        /// </summary>
        public bool IsLicensed()
        {
            return true;
        }

        /// <summary>
        /// Null means the tool has no custom dialog class.
        /// </summary>
        public ESRI.ArcGIS.esriSystem.UID DialogCLSID
        {
            get { return null; }
        }

        public string MetadataFile
        {
            get { return METADATA_FILE; }
        }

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
