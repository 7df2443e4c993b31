using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Web;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GISClient;

namespace ESRI.ArcGIS.GpMetadataFunctions.MDPublisher
{
    /// <summary>
    /// Interface IMetadataFetchThumbnail causes the class to fetch a thumbnail.
    /// </summary>
    public interface IMetadataFetchThumbnail
    {
        /// <summary>
        /// Insert an encoded thumbnail at the current builder position.
        /// </summary>
        void FetchThumbnail(StringBuilder sb);
    }

    /// <summary>
    /// Interface IMetadataPublishErrors is implemented to catch errors from the publish process.
    /// </summary>
    public interface IMetadataPublishErrors
    {
        /// <summary>
        /// Process an object that is invalid as a source.
        /// </summary>
        void InvalidSource(object o);

        /// <summary>
        /// Process an IO error while attempting to write a Publish DocID back to the source.
        /// </summary>
        void UnableToWritePublishedDocID();
    }

    /// <summary>
    /// Interface IMetadataDataset contains the information used to publish a metadata document.
    /// </summary>
    public interface IMetadataDataset
    {
        /// <summary>
        /// Specify a user-friendly name for the dataset.
        /// </summary>
        string Name
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the minimum X coordinate for the data extent.
        /// </summary>
        double MinX
        {
            // The extent is four independent doubles. Nothing in this interface ties MinX to MaxX
            // or MinY to MaxY, so callers cannot assume an ordered box.
            set;
            get;
        }

        /// <summary>
        /// Specify the maximum X coordinate for the data extent.
        /// </summary>
        double MaxX
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the minimum Y coordinate for the data extent.
        /// </summary>
        double MinY
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the maximum Y coordinate for the data extent.
        /// </summary>
        double MaxY
        {
            set;
            get;
        }

        /// <summary>
        /// Specify a well formed metdata document.
        /// </summary>
        string Document
        {
            set;
            get;
        }

        /// <summary>
        /// Specify a unique guid for the metadata document.
        /// </summary>
        string DocUUID
        {
            set;
            get;
        }

        /// <summary>
        /// Acquire the thumbnail fetch.
        /// </summary>
        IMetadataFetchThumbnail FetchThumbnail
        {
            // The fetcher writes at the builder's current position, so callers place the builder
            // where the encoded thumbnail belongs before calling it.
            set;
            get;
        }

        /// <summary>
        /// Boolean is true if the document is private.
        /// </summary>
        bool IsPrivate
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the parent Doc UUID.
        /// </summary>
        string ParentDocUUID
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the content type.
        /// </summary>
        string ContentType
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the service type.
        /// </summary>
        string ServiceType
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the service name.
        /// </summary>
        string ServiceName
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the service URL.
        /// </summary>
        string ServiceURL
        {
            set;
            get;
        }

        /// <summary>
        /// Boolean is true if this is a service.
        /// </summary>
        bool IsService
        {
            // Unlike the service fields above, this flag has no setter: implementations derive it
            // and callers cannot force it.
            get;
        }

        /// <summary>
        /// Specify a service distribution link.
        /// </summary>
        string OnlineLink
        {
            set;
            get;
        }

        /// <summary>
        /// Boolean is true if this is a folder.
        /// </summary>
        bool IsFolder
        {
            set;
            get;
        }

        /// <summary>
        /// Boolean is true if the dataset has an envelope.
        /// </summary>
        bool HasEnvelope
        {
            // Read-only like IsService. The envelope flag is reported by the implementation, not
            // assigned alongside MinX through MaxY.
            get;
        }

        /// <summary>
        /// Boolean is true if the dataset is valid.
        /// </summary>
        bool IsValid
        {
            // No setter; the implementation decides validity.
            get;
        }

        /// <summary>
        /// Specify a source that implements interface IMetadataPublisherSource.
        /// </summary>
        IMetadataPublisherSource Source
        {
            // This is the object told of the outcome, through PublishSuccessful or
            // PublishNotSuccessful.
            set;
            get;
        }

        /// <summary>
        /// Boolean is true if the dataset contains a thumbnail.
        /// </summary>
        bool HasThumbnail
        {
            // Read-only, and separate from the settable FetchThumbnail property.
            get;
        }

    }

    /// <summary>
    /// Interface IMetadataPublisherSource should be implemented by sources that wish
    /// to have the publish process inform them about the progress of publish transactions.
    /// </summary>
    public interface IMetadataPublisherSource
    {
        /// <summary>
        /// Respond to a successful publish transaction. 
        /// </summary>
        void PublishSuccessful();

        /// <summary>
        /// Respond to an unsuccessful publish transaction.
        /// </summary>
        void PublishNotSuccessful();
    }

    /// <summary>
    /// Interface IMetadataPublishResponse hold the resulting status of a publish transaction.
    /// </summary>
    public interface IMetadataPublishResponse
    {
        /// <summary>
        /// Specify the Error string.
        /// </summary>
        string Error
        {
            // Every member of the response is get-only, so whoever creates a response fills it and
            // callers can only read it.
            get;
        }

        /// <summary>
        /// Boolean is true if the transaction ok.
        /// </summary>
        bool IsOK
        {
            // IsOK and HasError are separate flags; the interface does not define them as
            // opposites.
            get;
        }

        /// <summary>
        /// Boolean is true if the transaction had already been published.
        /// </summary>
        bool IsReplaced
        {
            get;
        }

        /// <summary>
        /// Boolean is true if there was an error during the transaction.
        /// </summary>
        bool HasError
        {
            get;
        }
    }

    /// <summary>
    /// Interface IMetadataPublishHelper publishes a metadata document to a service.
    /// </summary>
    public interface IMetadataPublishHelper
    {
        /// <summary>
        /// Publish a metadata document within a dataset to a metadata service.
        /// </summary>
        IMetadataPublishResponse Publish(IMetadataDataset mdDataset);
        
        /// <summary>
        /// Specify to the Service Username.
        /// </summary>
        string Username
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the service Password
        /// </summary>
        string Password
        {
            set;
            get;
        }

        /// <summary>
        /// Specify the service name
        /// </summary>
        string ServiceName
        {
            // The helper carries its own service name and URL besides the ones on each dataset.
            // The interface does not say which pair Publish uses.
            set;
            get;
        }

        /// <summary>
        /// Specify the service url.
        /// </summary>
        string ServiceURL
        {
            set;
            get;
        }
    }

    /// <summary>
    /// Interface IMetadataDatasetFactory should be implemented by clients that require the services
    /// of IMetadataPublisher.
    /// </summary>
    public interface IMetadataDatasetFactory
    {
        /// <summary>
        /// Acquire a new instance of type IMetadataDataset.
        /// </summary>
        IMetadataDataset CreateMetadataDataset();
    }

    /// <summary>
    /// Interface IMetadataPublisher extracts dataset information from the sources.
    /// </summary>
    public interface IMetadataPublisher
    {
        /// <summary>
        /// Determine if the sources refers to at least one metadata containing object.
        /// </summary>
        bool CanExtract(object[] sources);

        /// <summary>
        /// Determine if sources can become the source for extraction.
        /// </summary>
        bool SetExtract(object[] sources);

        /// <summary>
        /// Extract datasets from the source.
        /// </summary>
        void ExtractDatasets(IList mdDatasets);

        /// <summary>
        /// Specify the error handling object that implements IMetadataPublishErrors
        /// </summary>
        IMetadataPublishErrors ErrorHandler
        {
            // Receives InvalidSource for rejected sources, and UnableToWritePublishedDocID when a
            // published DocID cannot be written back.
            set;
            get;
        }

        /// <summary>
        /// Specify the factory that creates objects that implement IMetadataDataset.
        /// </summary>
        IMetadataDatasetFactory MetadataDatasetFactory
        {
            // ExtractDatasets takes an untyped IList, so nothing in its signature ties the list
            // entries to this factory's type.
            set;
            get;
        }

    }        
}
