// Stand-in for the host's geoprocessing framework: a plain replacement so the project's code runs;
// not the real product.
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.DataSourcesFile;

namespace ESRI.ArcGIS.Geoprocessing
{
	public enum esriGPParameterDirection
	{
		esriGPParameterDirectionInput,
		esriGPParameterDirectionOutput
	}

	public enum esriGPParameterType
	{
		esriGPParameterTypeRequired,
		esriGPParameterTypeOptional,
		esriGPParameterTypeDerived
	}

	public interface IGPEnvironmentManager
	{
	}

	public interface IGPDomain
	{
	}

	public interface IGPCodedValueDomain
	{
		void AddStringCode(string code, string name);
	}

	public class GPCodedValueDomainClass : IGPCodedValueDomain, IGPDomain
	{
		/// <summary>
		/// The host's coded value domain has no public Codes dictionary; this field exists so
		/// callers such as RunTool can list the codes.
		/// </summary>
		public Dictionary<string, string> Codes = new Dictionary<string, string>();

		public void AddStringCode(string code, string name)
		{
			Codes[code] = name;
		}
	}

	public interface IGPString
	{
		string Value { get; set; }
	}

	public class GPStringClass : IGPString, IGPValue, IClone
	{
		public string Value { get; set; }

		public string GetAsText()
		{
			return Value ?? "";
		}

		public void SetAsText(string text)
		{
			Value = text;
		}

		public IClone Clone()
		{
			return new GPStringClass { Value = Value };
		}
	}

	public class GPStringTypeClass : IGPDataType
	{
		public IGPValue CreateValue(string text)
		{
			return new GPStringClass { Value = text };
		}
	}

	public interface IGPLayer : IGPValue
	{
	}

	/// <summary>A layer's data is given by its file here, so a layer value is a file value.</summary>
	public class GPLayerTypeClass : DETypeClass
	{
	}

	public interface IGPCompositeDataType
	{
		void AddDataType(IGPDataType dataType);
	}

	/// <summary>Values of a composite are made by its first data type.</summary>
	public class GPCompositeDataType : IGPCompositeDataType, IGPDataType
	{
		private List<IGPDataType> dataTypes = new List<IGPDataType>();

		public void AddDataType(IGPDataType dataType)
		{
			dataTypes.Add(dataType);
		}

		public IGPValue CreateValue(string text)
		{
			return dataTypes[0].CreateValue(text);
		}
	}

	public class GPCompositeDataTypeClass : GPCompositeDataType
	{
	}

	public interface IGPParameter
	{
		string Name { get; }
		string DisplayName { get; }
		IGPDataType DataType { get; }
		IGPValue Value { get; }
		esriGPParameterDirection Direction { get; }
		esriGPParameterType ParameterType { get; }
		bool Enabled { get; }
		IGPDomain Domain { get; }
	}

	public interface IGPParameter2 : IGPParameter
	{
	}

	public interface IGPParameterEdit
	{
		string Name { get; set; }
		string DisplayName { get; set; }
		IGPDataType DataType { get; set; }
		IGPValue Value { get; set; }
		esriGPParameterDirection Direction { get; set; }
		esriGPParameterType ParameterType { get; set; }
		bool Enabled { get; set; }
		IGPDomain Domain { get; set; }
	}

	public interface IGPParameterEdit3 : IGPParameterEdit
	{
		void AddDependency(string name);
	}

	public class GPParameterClass : IGPParameter2, IGPParameterEdit3
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public IGPDataType DataType { get; set; }
		public IGPValue Value { get; set; }
		public esriGPParameterDirection Direction { get; set; }
		public esriGPParameterType ParameterType { get; set; }
		public bool Enabled { get; set; }
		public IGPDomain Domain { get; set; }
		public List<string> Dependencies = new List<string>();

		public void AddDependency(string name)
		{
			Dependencies.Add(name);
		}
	}

	public interface IGPFunction
	{
		string Name { get; }
		string DisplayName { get; }
		IName FullName { get; }
		IArray ParameterInfo { get; }
		IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);
		void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages messages);
		bool IsLicensed();
		UID DialogCLSID { get; }
		string MetadataFile { get; }
		int HelpContext { get; }
		string HelpFile { get; }
		object GetRenderer(IGPParameter pParam);
	}

	public interface IGPToolBackground
	{
		bool CanRunInBackground { get; set; }
	}

	public interface IGPName : IName
	{
		string Name { get; }
		string DisplayName { get; }
		string Description { get; }
		string Category { get; }
	}

	public class GPFunctionNameClass : IGPName
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public string Category { get; set; }
	}

	/// <summary>What the host asks of a tool library: its tools' names, and a tool by its name.</summary>
	public interface IGPFunctionFactory
	{
		IArray GetFunctionNames();
		IGPFunction GetFunction(string name);
	}

	public interface IGPUtilities
	{
		IGPMessages InternalValidate(IArray paramInfo, IArray paramvalues, bool updateValues, bool useDomains, IGPEnvironmentManager envMgr);
		IGPValue UnpackGPValue(object param);
		void PackGPValue(IGPValue value, object param);
		IGPValue GenerateDefaultOutputValue(IGPEnvironmentManager envMgr, string functionName, IGPParameter outputParam, IGPValue inputValue, string extension, int index);
		object GetGxObject(IDataElement element);
		IName GetNameObjectFromLocation(string location);
	}

	public interface IGPUtilities2 : IGPUtilities
	{
		object Open(IGPValue value);
		IName GetNameObject(IDataElement element);
	}

	/// <summary>
	/// Inputs here are plain files: they have no catalog, name or metadata object of their own, so
	/// Open, GetNameObject, GetNameObjectFromLocation and GetGxObject give null.
	/// </summary>
	public class GPUtilitiesClass : IGPUtilities2
	{
		/// <summary>
		/// Only empty required inputs are reported. paramInfo, updateValues, useDomains and envMgr
		/// are ignored, so no domain or data-type check is made; the host's InternalValidate checks
		/// values against their domains when useDomains is true.
		/// </summary>
		public IGPMessages InternalValidate(IArray paramInfo, IArray paramvalues, bool updateValues, bool useDomains, IGPEnvironmentManager envMgr)
		{
			GPMessagesClass messages = new GPMessagesClass();
			for (int i = 0; i < paramvalues.Count; i++)
			{
				IGPParameter param = (IGPParameter)paramvalues.get_Element(i);
				if (param.ParameterType == esriGPParameterType.esriGPParameterTypeRequired &&
					param.Direction == esriGPParameterDirection.esriGPParameterDirectionInput &&
					(param.Value == null || param.Value.GetAsText().Length == 0))
				{
					messages.Add(new GPMessageClass
					{
						Description = (param.DisplayName ?? param.Name) + ": a value is required.",
						Type = esriGPMessageType.esriGPMessageTypeError
					});
				}
			}
			return messages;
		}

		public IGPValue UnpackGPValue(object param)
		{
			return ((IGPParameter)param).Value;
		}

		public void PackGPValue(IGPValue value, object param)
		{
			((IGPParameterEdit)param).Value = value;
		}

		public IGPValue GenerateDefaultOutputValue(IGPEnvironmentManager envMgr, string functionName, IGPParameter outputParam, IGPValue inputValue, string extension, int index)
		{
			string input = inputValue.GetAsText();
			string name = Path.GetFileNameWithoutExtension(input) + "_" + functionName + "." + extension;
			IGPValue value = new DEFileClass();
			value.SetAsText(Path.Combine(Path.GetDirectoryName(input), name));
			return value;
		}

		public object GetGxObject(IDataElement element)
		{
			return null;
		}

		public IName GetNameObjectFromLocation(string location)
		{
			return null;
		}

		public object Open(IGPValue value)
		{
			return null;
		}

		public IName GetNameObject(IDataElement element)
		{
			return null;
		}
	}
}
