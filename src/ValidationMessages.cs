/*
 * Wraps another validation observer, adds a GP message for each start, end and failed check, and
 * forwards every call to the wrapped observer. The wrapped observer's return values are passed
 * back unchanged.
 */
using System;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.MetadataTranslator;
using ESRI.ArcGIS.MetadataTranslator.Model;


namespace ESRI.ArcGIS.GpMetadataFunctions
{
	class ValidationMessages : IValidationObserver
	{
		private IValidationObserver decorated;
		private IGPMessages messages;
		private bool stopOnError;

		public ValidationMessages(IValidationObserver decorated, IGPMessages messages, bool stopOnError)
		{
			this.decorated = decorated;
			this.messages = messages;
			this.stopOnError = stopOnError;
		}

		public void StartValidation(string source)
		{
			IGPMessage msg = new GPMessageClass();
			msg.Description = "Starting validation: " + source;
			msg.Type = esriGPMessageType.esriGPMessageTypeEmpty;
			messages.Add(msg);

			decorated.StartValidation(source);
		}

		public void EndValidation()
		{
			IGPMessage msg = new GPMessageClass();
			msg.Description = "Finshed validation.";
			msg.Type = esriGPMessageType.esriGPMessageTypeEmpty;
			messages.Add(msg);

			decorated.EndValidation();
		}

		public bool ValidationFailed(IExpression expr)
		{
            string message = string.Format(Utils.GetResString(Utils.IDS_VALIDATION_FAILURE), expr.ToString());

			IGPMessage msg = new GPMessageClass();
			msg.Description = message;

			// stopOnError only changes how the failure is reported; whether validation goes on is
			// decided by the wrapped observer's return value.
			if (stopOnError)
			{
				msg.Type = esriGPMessageType.esriGPMessageTypeError;
			}
			else
			{
				msg.Type = esriGPMessageType.esriGPMessageTypeWarning;
			}

			messages.Add(msg);

			return decorated.ValidationFailed(expr);
		}

		public bool TestValidation(IExpression expr)
		{
			// Passed straight through, so tests that do not fail add no message.
			return decorated.TestValidation(expr);
		}
	}
}
