namespace ESRI.ArcGIS.GpMetadataFunctions.MDPublisher
{
    /// <summary>
    /// AbstractPublishHelper provides a base implementation of the IMetadataPublishHelper interface
    /// for dependencies on external resources, i.e. external web servers, etc.  It provides basic
    /// properties for holding the username, password, service name and server URL.
    /// </summary>
    public abstract class AbstractPublishHelper : IMetadataPublishHelper
    {
        /// <summary>
        /// Username when required for login
        /// </summary>
        private string username;
        /// <summary>
        /// Password when required for login
        /// </summary>
        private string password;
        /// <summary>
        /// URL of external server
        /// </summary>
        private string serviceURL;
        /// <summary>
        /// Name of service on external server
        /// </summary>
        private string serviceName;
        #region IMetadataPublishHelper Members

        /// <summary>
        /// Publish - method used by AbstractPublishHelper for Publishing to an external server
        /// </summary>
        /// <param name="mdDataset">Metadata source to publish</param>
        /// <returns></returns>
        public abstract IMetadataPublishResponse Publish(IMetadataDataset mdDataset);

        /// <summary>
        /// Holds no state beyond the four settings; each one stays null until a caller sets it.
        /// </summary>
        public AbstractPublishHelper()
        {
        }

        /// <summary>
        /// Username - Username when required for login
        /// </summary>
        public string Username
        {
            // Plain pass-through accessors with no validation, so null or empty values are stored
            // as given and any checks fall to the subclass that publishes.
            get
            {
                return username;
            }

            set
            {
                username = value;
            }
        }

        /// <summary>
        /// Password - Password when required for login
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }

            // Stored as a plain string in memory; nothing here clears or protects it.
            set
            {
                password = value;
            }
        }

        /// <summary>
        /// ServiceName - Name of service on external server for publishing
        /// </summary>
        public string ServiceName
        {
            get
            {
                return serviceName;
            }

            set
            {
                serviceName = value;
            }
        }

        /// <summary>
        /// ServiceURL - URL of external server for publishing
        /// </summary>
        public string ServiceURL
        {
            // The URL is not parsed or checked here; a malformed value only shows up when a
            // subclass uses it.
            get
            {
                return serviceURL;
            }

            set
            {
                serviceURL = value;
            }
        }
        #endregion
    }
}
