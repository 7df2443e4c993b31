/*
 * Geoprocessing tool, exposed to COM, that publishes metadata documents to an IMS service.
 * CreateParameters defines seven parameters whose order must match the index constants, because
 * validation and execution read values by position. Validate copies the input into the derived
 * output before running internal validation. Execute runs _Execute and turns any escaped exception
 * into an error message. _Execute reads the connection settings, builds a Publisher from the
 * publisher file, configures its helper and uses a CompositePublisher to extract datasets. It then
 * publishes each dataset, reporting problems as warnings and notifying the dataset's source.
 * ErrorHandler routes extraction problems into the same message list.
 */
using System;
using System.Web;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Configuration.Install;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GISClient;

using ESRI.ArcGIS.GpMetadataFunctions.MDPublisher;

namespace ESRI.ArcGIS.GpMetadataFunctions
{
	/// <summary>
    /// Publishes metadata to an ArcIMS instance.
	/// </summary>
	[Guid("A41635EE-91E0-11DA-8BDE-F66BAD1E3F3A")]
	[ComVisible(true)]
	public class IMSMDPublisher : IGPFunction, IGPToolBackground
	{
		/// <summary>
		/// Shared by Validate, _Execute and CopyDerived for validating, unpacking and packing
		/// parameter values.
		/// </summary>
		IGPUtilities gpUtilities = new GPUtilitiesClass();

		private const string IDS_INVALID_PUB_SOURCE="IDS_INVALID_PUB_SOURCE";
		private const string IDS_ERROR_PUBDOCID="IDS_ERROR_PUBDOCID";
		private const string IDS_NO_VALID_SOURCES="IDS_NO_VALID_SOURCES";
		
		private const int HELP_CONTEXT = 2070003;
		private const string HELP_FILE = "ArcInfoMain.chm";

		private const string METADATA_FILE = "mdpublisher_conversion.xml";

		// Define the name and index for each parameter
		private const string PARAM_NAME_INPUT = "source";
		/// <summary>
		/// Each index must equal the position at which CreateParameters adds that parameter;
		/// _Execute and CopyDerived fetch values only by these indexes.
		/// </summary>
		private const int PARAM_NAME_INPUT_INDEX = 0;
		private const string PARAM_NAME_PUBLISHER = "publisher";
		private const int PARAM_NAME_PUBLISHER_INDEX = 1;
		private const string PARAM_NAME_URL = "url";
		private const int PARAM_NAME_URL_INDEX = 2;
		private const string PARAM_NAME_SERVICE = "service";
		private const int PARAM_NAME_SERVICE_INDEX = 3;
		private const string PARAM_NAME_USER = "user";
		private const int PARAM_NAME_USER_INDEX = 4;
		private const string PARAM_NAME_PASSWORD = "password";
		private const int PARAM_NAME_PASSWORD_INDEX = 5;
		private const string PARAM_NAME_OUTPUT = "output";
		private const int PARAM_NAME_OUTPUT_INDEX = 6;

        /// <summary>
        /// Handed to the publisher during extraction so bad sources and docid write failures are
        /// added as warnings to the tool's messages instead of stopping the run.
        /// </summary>
        private class ErrorHandler : IMetadataPublishErrors
        {
            private IGPMessages messages;
            public ErrorHandler(IGPMessages messages)
            {
                this.messages = messages;
            }

            public void InvalidSource(object o)
            {
                IGPMessage message = new GPMessageClass();
                message.Description = String.Format(Utils.GetResString(IDS_INVALID_PUB_SOURCE), o);
                message.Type = esriGPMessageType.esriGPMessageTypeWarning;
                messages.Add(message);
            }
            public void UnableToWritePublishedDocID()
            {
                IGPMessage message = new GPMessageClass();
                message.Description = String.Format(Utils.GetResString(IDS_ERROR_PUBDOCID));
                message.Type = esriGPMessageType.esriGPMessageTypeWarning;
                messages.Add(message);
            }
        }

		public IMSMDPublisher()
		{
		}

		// BACKGROUND PROCESSING
		public bool CanRunInBackground 
		{
			// Always false; the setter throws NotSupportedException, so background execution
			// cannot be switched on.
			get { return false; }
			set { throw new System.NotSupportedException(); }
		}

		// GP FUNCTION IMPLEMENTATION

		private static IArray CreateParameters()
		{
			// Builds a fresh array on every call, so ParameterInfo, Validate and _Execute each
			// work with new parameter objects rather than shared ones.
			IArray parameters = new ArrayClass();
			IGPParameterEdit3 parameter = null;

			// First parameter: Source document - required

			parameter = new GPParameterClass();
			parameter.DataType = Utils.GetInputMetadataDataType();
			parameter.Value = new DEFileClass();
			parameter.Name = PARAM_NAME_INPUT;
			parameter.DisplayName = Utils.GetResString("IDS_XSL_PARAM_INPUT");
			parameter.Enabled = true;
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
			parameters.Add(parameter);



			// Second parameter: a catalog path for publishers - required 

			parameter = new GPParameterClass();
			// The publisher parameter takes a file path; _Execute passes its text to the Publisher
			// constructor.
			parameter.DataType = new DEFileTypeClass();
			
			parameter.DisplayName = Utils.GetResString("IDS_PUB_PARAM_PUBLISHER");
			parameter.Enabled = true;
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			parameter.Name = PARAM_NAME_PUBLISHER;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
			parameters.Add(parameter);

			// Third parameter: the target url - optional

			parameter = new GPParameterClass();
			parameter.DataType = new GPStringTypeClass();
			parameter.DisplayName = Utils.GetResString("IDS_PUB_PARAM_URL");
			parameter.Enabled = true;
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			parameter.Name = PARAM_NAME_URL;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
			parameters.Add(parameter);

			// Fourth parameter: the target service - optional

			parameter = new GPParameterClass();
			parameter.DataType = new GPStringTypeClass();
			parameter.DisplayName = Utils.GetResString("IDS_PUB_PARAM_SERVICE");
			parameter.Enabled = true;
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			parameter.Name = PARAM_NAME_SERVICE;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
			parameters.Add(parameter);

			// Fifth parameter: the target username - optional

			parameter = new GPParameterClass();
			parameter.DataType = new GPStringTypeClass();
			parameter.DisplayName = Utils.GetResString("IDS_PUB_PARAM_USER");
			parameter.Enabled = true;
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			parameter.Name = PARAM_NAME_USER;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
			parameters.Add(parameter);

			// 6th parameter: the target password - optional

			parameter = new GPParameterClass();
			parameter.DataType = new GPStringTypeClass();
			parameter.DisplayName = Utils.GetResString("IDS_PUB_PARAM_PASSWORD");
			parameter.Enabled = true;
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
			parameter.Name = PARAM_NAME_PASSWORD;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
			parameters.Add(parameter);


			// last parameter: output file - required, derived

			parameter = new GPParameterClass();
			parameter.DataType = Utils.GetInputMetadataDataType();
			parameter.Value = new DEFileClass();
			parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
			parameter.DisplayName = Utils.GetResString("IDS_PUB_PARAM_OUTPUT");
			parameter.Enabled = true;
			parameter.Name = PARAM_NAME_OUTPUT;
			parameter.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
			// The output is derived from the input and never entered by the user; CopyDerived
			// fills it with a clone of the input value.
			parameter.AddDependency(PARAM_NAME_INPUT);
			parameters.Add(parameter);
			return parameters;
		}

		public IArray ParameterInfo
		{
			get { return CreateParameters(); }
		}

		public IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr)
		{
			// Runs before validation so the derived output already mirrors the input when
			// InternalValidate checks the parameters.
			CopyDerived(paramvalues);
			IGPMessages messages = gpUtilities.InternalValidate(CreateParameters(), paramvalues, 
				updateValues, true, envMgr);
			return messages;
		}

		public void Execute(IArray paramvalues, ITrackCancel trackcancel, 
		  IGPEnvironmentManager envMgr, IGPMessages messages)
		{
			try
			{
				_Execute(paramvalues, trackcancel, envMgr, messages);
			}
			catch(Exception ex)
			{
				// Any exception thrown by _Execute is reported as a single error message instead
				// of propagating to the geoprocessing host.
				IGPMessage message2 = new GPMessageClass();
				message2.Description = ex.Message;
				message2.Type = esriGPMessageType.esriGPMessageTypeError;
				messages.Add(message2);
			}
		}

		private void _Execute(IArray paramvalues, ITrackCancel trackcancel, 
		  IGPEnvironmentManager envMgr, IGPMessages messages)
		{
			// The messages object is cast to a single IGPMessage to test for an error; if there is
			// one, the whole set is added and nothing is published.
			IGPMessages validateMessages = gpUtilities.InternalValidate(CreateParameters(), paramvalues, false, false, envMgr);
			IGPMessage message = (IGPMessage)validateMessages;
			if (message.IsError())
			{
				messages.Add(message);
				return;
			}

			// get the http input
			string url = null, service = null, user = null, passwd = null, 
				inSource = null, publisherSource = null;
			IGPValue gpValue;
			IGPParameter pValue;
			IGPValue inputValue = null;

			// Optional values stay null when the parameter unpacks to null, and those nulls are
			// passed on to the helper's connection properties unchanged.
			pValue = ((IGPParameter)paramvalues.get_Element(PARAM_NAME_URL_INDEX));
			gpValue = gpUtilities.UnpackGPValue(pValue);
			if(gpValue!=null)
                url = gpValue.GetAsText();
			pValue = ((IGPParameter)paramvalues.get_Element(PARAM_NAME_SERVICE_INDEX));
			gpValue = gpUtilities.UnpackGPValue(pValue);
			if(gpValue!=null)
                service = gpValue.GetAsText();

			pValue = ((IGPParameter)paramvalues.get_Element(PARAM_NAME_USER_INDEX));
			gpValue = gpUtilities.UnpackGPValue(pValue);
			if(gpValue!=null)
				user = gpValue==null?null:gpValue.GetAsText();

			pValue = ((IGPParameter)paramvalues.get_Element(PARAM_NAME_PASSWORD_INDEX));
			gpValue = gpUtilities.UnpackGPValue(pValue);
			if(gpValue!=null)
				passwd = gpValue==null?null:gpValue.GetAsText();

			pValue = ((IGPParameter)paramvalues.get_Element(PARAM_NAME_INPUT_INDEX));
			gpValue = gpUtilities.UnpackGPValue(pValue);
			// The unpacked input value is kept as well as its text, because the extractor needs
			// the value itself alongside the name object resolved from the text.
			inputValue = gpValue;
			if(inputValue!=null) // test this first in case later execute needs...
				inSource = gpValue==null?null:gpValue.GetAsText();

			pValue = ((IGPParameter)paramvalues.get_Element(PARAM_NAME_PUBLISHER_INDEX));
			gpValue = gpUtilities.UnpackGPValue(pValue);
			if(gpValue!=null)
				publisherSource = gpValue==null?null:gpValue.GetAsText();

			IMetadataPublisher mdPublisher = null;
			IList mdDatasets = new System.Collections.ArrayList();

			Publisher pub = null;
			IMetadataPublishHelper helper = null;
            try
            {
                // Any exception while reading the publisher, configuring its helper or building
                // the composite publisher stops the tool with an error message before anything is
                // extracted.
                pub = new Publisher(publisherSource);
                helper = pub.GetPublishHelper();
                // For the IMS helper these settings must be in place before the first Publish,
                // because its agent copies them when it sends the first request.
                helper.ServiceURL = url;
                helper.ServiceName = service;
                helper.Username = user;
                helper.Password = passwd;
                mdPublisher = new CompositePublisher(pub.GetPublishers());
                mdPublisher.MetadataDatasetFactory = pub.GetMetadataDatasetFactory();
            }
            catch (Exception ex1)
            {
                IGPMessage message1 = new GPMessageClass();
                message1.Description = ex1.Message;
                message1.Type = esriGPMessageType.esriGPMessageTypeError;
                messages.Add(message1);
                return;
            }

			IName name = this.gpUtilities.GetNameObjectFromLocation(inSource);
			// The same two-element array, GP value then name object, is first checked by
			// CanExtract and then handed to SetExtract.
			object[] extractor = {inputValue, name};
			if (!mdPublisher.CanExtract(extractor))
			{	// we cant handle the oLayer or dataset
				IGPMessage message1 = new GPMessageClass();
                message1.Description = string.Format(Utils.GetResString(IDS_NO_VALID_SOURCES), new object[0]);
				message1.Type = esriGPMessageType.esriGPMessageTypeError;
				messages.Add(message1);
				return;
			}

			ErrorHandler errHandler =  new ErrorHandler(messages);
				
            try
            {
                // The extract target and error handler are set before ExtractDatasets, which fills
                // mdDatasets; a throw here ends the run with an error and no publishing.
                mdPublisher.SetExtract(extractor);
                mdPublisher.ErrorHandler = errHandler;
                mdPublisher.ExtractDatasets(mdDatasets);
            }
            catch (Exception exception)
            {
                IGPMessage message2 = new GPMessageClass();
                message2.Description = exception.Message;
                message2.Type = esriGPMessageType.esriGPMessageTypeError;
                messages.Add(message2);
                return;
            }

			// Datasets are published one at a time and independently: an error response or an
			// exception only adds a warning, and the loop moves on to the next dataset.
			foreach(IMetadataDataset mdd in mdDatasets)
			{
				IMetadataPublishResponse response = null;
				try
				{
					response = helper.Publish(mdd);
					// The source, when present, is told about the outcome; when Publish throws,
					// the catch below adds a warning without notifying the source.
					if(response.HasError)
					{
						IGPMessage message1 = new GPMessageClass();
						message1.Description = response.Error;
						message1.Type = esriGPMessageType.esriGPMessageTypeWarning;
						messages.Add(message1);
						if(mdd.Source!=null)
							mdd.Source.PublishNotSuccessful();
					}
					else
					{
						if(mdd.Source!=null)
							mdd.Source.PublishSuccessful();
					}
				}
				catch(Exception ex)
				{
					IGPMessage message1 = new GPMessageClass();
					message1.Description = ex.Message;
					message1.Type = esriGPMessageType.esriGPMessageTypeWarning;
					messages.Add(message1);
				}
			}
		}

		// we have source, so copy all but target URN - 
		// the derived param is only for the return value
		private void CopyDerived(IArray paramvalues)
		{
			// Assumes the input already holds a value; cloning a null unpack would throw
			// here.
			IGPParameter pValue = ((IGPParameter)paramvalues.get_Element(PARAM_NAME_INPUT_INDEX));
			IGPValue gpValue = gpUtilities.UnpackGPValue(pValue);
			// The input is cloned so the output parameter receives its own value object rather
			// than the same one as the input.
			IGPValue gpclone = (IGPValue)((IClone)gpValue).Clone();
			// last parameter is the output return parameter
			pValue = ((IGPParameter)paramvalues.get_Element(PARAM_NAME_OUTPUT_INDEX));
			gpUtilities.PackGPValue(gpclone, pValue);
		}

		public string Name
		{
			get { return "MDPublisher"; }
		}

		public string DisplayName
		{
			get { return Utils.GetResString("IDS_AIMSPUBLISH_DISP"); }
		}

		public IName FullName
		{
			get
			{
				MetadataToolsFactory factory = new MetadataToolsFactory();
				// The factory builds the tool's name object for the utilAIMSPublish utility.
				return (IName)factory.CreateGPFunctionNames((int)enumMetadataUtility.utilAIMSPublish);
			}
		}
		public bool IsLicensed()
		{
			// Always reports the tool as licensed.
			return true;
		}

		public UID DialogCLSID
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

		public object GetRenderer(IGPParameter pParam)
		{
			return null;
		}
	}
}
