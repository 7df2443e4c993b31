/*
 * Reports metadata generator errors and required-value failures as geoprocessing messages while
 * passing every observer callback on to another observer. It wraps that observer: each call is
 * forwarded unchanged, and the two failure callbacks first add a message to the shared message
 * list. The stopOnError flag only sets whether those messages are errors or warnings. The wrapped
 * observer still decides the returned result.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.MetadataTranslator.Template;

namespace ESRI.ArcGIS.GpMetadataFunctions
{
    /// <summary>
    /// Generator observer that reports generation errors as GP messages
    /// </summary>
    class GeneratorMessages : IGeneratorObserver
    {
        /// <summary>
        /// Observer that receives every call after this class has done its own work; its return
        /// values become this class's return values.
        /// </summary>
        private IGeneratorObserver decorated;
        private IGPMessages messages;
        /// <summary>
        /// True makes reported failures errors; false makes them warnings.
        /// </summary>
        private bool stopOnError;

        public GeneratorMessages(IGeneratorObserver decorated, IGPMessages messages, bool stopOnError)
        {
            this.decorated = decorated;
            this.messages = messages;
            this.stopOnError = stopOnError;
        }

        #region IGeneratorObserver Members

        public bool FailedGoal(GoalNode goal)
        {
            return decorated.FailedGoal(goal);
        }

        public void GenerateElement(TemplateElement elem)
        {
            decorated.GenerateElement(elem);
        }

        /// <summary>
        /// The message text is trimmed before it is stored. The message is added before forwarding,
        /// so it is logged whatever the wrapped observer returns.
        /// </summary>
        public bool GenerateError(ESRI.ArcGIS.MetadataTranslator.Template.Generator.ErrorCode errorCode, ESRI.ArcGIS.MetadataTranslator.Template.ITemplateNode node, ESRI.ArcGIS.MetadataTranslator.Solutions solutions)
        {
            IGPMessage msg = new GPMessageClass();
            string message = GeneratorObserverLog.GetErrorMessage(errorCode, node, solutions);
            msg.Description = message.Trim();
            msg.Type = stopOnError ? esriGPMessageType.esriGPMessageTypeError : esriGPMessageType.esriGPMessageTypeWarning;

            messages.Add(msg);

            return decorated.GenerateError(errorCode, node, solutions);
        }

        public void GenerateGoal(GoalNode goal, ESRI.ArcGIS.MetadataTranslator.Solutions solutions)
        {
            decorated.GenerateGoal(goal, solutions);
        }

        /// <summary>
        /// Same pattern as GenerateError, but the text comes from the required-value message
        /// helper.
        /// </summary>
        public bool GenerateRequiredFailure(ITemplateNode node, string variableName)
        {
            IGPMessage msg = new GPMessageClass();
            string message = GeneratorObserverLog.GetRequiredErrorMessage(node, variableName);
            msg.Description = message.Trim();
            msg.Type = stopOnError ? esriGPMessageType.esriGPMessageTypeError : esriGPMessageType.esriGPMessageTypeWarning;
            
            messages.Add(msg);
            
            return decorated.GenerateRequiredFailure(node, variableName);
        }

        #endregion
    }
}
