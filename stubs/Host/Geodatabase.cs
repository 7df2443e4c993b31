// Stand-in for the host's geodatabase and message types: a plain replacement so the project's code runs;
// not the real product.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
	public enum esriGPMessageType
	{
		esriGPMessageTypeEmpty,
		esriGPMessageTypeInformative,
		esriGPMessageTypeWarning,
		esriGPMessageTypeError
	}

	public interface IGPMessage
	{
		string Description { get; set; }
		esriGPMessageType Type { get; set; }
		bool IsError();
	}

	public class GPMessage : IGPMessage
	{
		public string Description { get; set; }
		public esriGPMessageType Type { get; set; }

		public bool IsError()
		{
			return Type == esriGPMessageType.esriGPMessageTypeError;
		}
	}

	public class GPMessageClass : GPMessage
	{
	}

	public interface IGPMessages
	{
		int Count { get; }
		IGPMessage GetMessage(int index);
		void Add(IGPMessage message);
	}

	/// <summary>
	/// A message list that is also read as one message: it is an error while it holds an error,
	/// and adding another list adds that list's messages.
	/// </summary>
	public class GPMessagesClass : IGPMessages, IGPMessage
	{
		private List<IGPMessage> messages = new List<IGPMessage>();

		public int Count
		{
			get { return messages.Count; }
		}

		public IGPMessage GetMessage(int index)
		{
			return messages[index];
		}

		public void Add(IGPMessage message)
		{
			GPMessagesClass list = message as GPMessagesClass;
			if (list == null)
			{
				messages.Add(message);
			}
			else if (list != this)
			{
				messages.AddRange(list.messages);
			}
		}

		public string Description
		{
			get { return string.Join("\n", messages.ConvertAll(m => m.Description).ToArray()); }
			set { Add(new GPMessageClass { Description = value, Type = Type }); }
		}

		public esriGPMessageType Type
		{
			get { return IsError() ? esriGPMessageType.esriGPMessageTypeError : esriGPMessageType.esriGPMessageTypeInformative; }
			set { }
		}

		public bool IsError()
		{
			return messages.Exists(m => m.IsError());
		}
	}

	public interface IGPValue
	{
		string GetAsText();
		void SetAsText(string text);
	}

	public interface IGPDataType
	{
		IGPValue CreateValue(string text);
	}

	public interface IDataElement
	{
	}

	public interface IDELayer
	{
	}

	public enum esriMetadataSyncAction
	{
		esriMSAAlways
	}

	public interface IMetadata
	{
		IPropertySet Metadata { get; set; }
		void Synchronize(esriMetadataSyncAction action, int interval);
	}

	public class DETypeClass : IGPDataType
	{
		public IGPValue CreateValue(string text)
		{
			IGPValue value = new ESRI.ArcGIS.DataSourcesFile.DEFileClass();
			value.SetAsText(text);
			return value;
		}
	}
}
