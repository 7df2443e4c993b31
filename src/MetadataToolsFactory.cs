/*
 * Tells the geoprocessing host which metadata tools exist and builds a tool object on request.
 * GetFunctionNames builds one name object per row of the tools table, reading the display name and
 * description from resources. GetFunction maps a tool Name to a new instance of its class. The
 * table and the switch are kept in step by hand, so a tool added to one must be added to the
 * other.
 */
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.ArcGIS.GpMetadataFunctions
{
	/// <summary>
	/// Each value is its tool's row in the tools table, e.g. utilXSLTransform = 2 is the third row.
	/// </summary>
	public enum enumMetadataUtility
	{
		utilESRITranslate = 0,
		utilUSGSMPTranslate = 1,
		utilXSLTransform = 2,
		utilAIMSPublish = 3,
		utilImportMetadata = 4
	}

	public class PrepFunctionName
	{
		public const int MetadataPreparationTranslator = (int)enumMetadataUtility.utilUSGSMPTranslate;
	}

	/// <summary>
	/// The host's entry to the library: lists the metadata tools and creates each by its Name.
	/// </summary>
	[ComVisible(true)]
	public class MetadataToolsFactory : IGPFunctionFactory
	{
		// Tool Name, display and description keys, in enumMetadataUtility order.
		private static readonly string[,] tools =
		{
			{ Utils.TOOL_NAME_ESRITranslate, Utils.IDS_ESRITRANSLATE_DISP, Utils.IDS_ESRITRANSLATE_DESC },
			{ Utils.TOOL_NAME_MPTranslate, Utils.IDS_USGSMPTRANSLATE_DISP, Utils.IDS_USGSMPTRANSLATE_DESC },
			{ Utils.TOOL_NAME_XSLTransform, Utils.IDS_XSLTRANSFORM_DISP, Utils.IDS_XSLTRANSFORM_DESC },
			{ Utils.TOOL_NAME_AIMSPUBLISH, Utils.IDS_AIMSPUBLISH_DISP, Utils.IDS_AIMSPUBLISH_DESC },
			{ Utils.TOOL_NAME_IMPORT_METADATA, Utils.IDS_IMPORT_METADATA_DISP, Utils.IDS_IMPORT_METADATA_DESC },
		};

		/// <summary>
		/// index must be 0 to 4; any other value throws IndexOutOfRangeException.
		/// </summary>
		public IGPName CreateGPFunctionNames(int index)
		{
			GPFunctionNameClass functionName = new GPFunctionNameClass();
			functionName.Name = tools[index, 0];
			functionName.DisplayName = Utils.GetResString(tools[index, 1]);
			functionName.Description = Utils.GetResString(tools[index, 2]);
			functionName.Category = Utils.CATEGORY_TOOLSET;
			return functionName;
		}

		public IArray GetFunctionNames()
		{
			IArray names = new ArrayClass();
			for (int i = 0; i < tools.GetLength(0); i++)
			{
				names.Add(CreateGPFunctionNames(i));
			}
			return names;
		}

		public IGPFunction GetFunction(string name)
		{
			// Names match case-sensitively; an unknown name gives null, and every call returns a
			// new tool object.
			switch (name)
			{
				case Utils.TOOL_NAME_ESRITranslate:
					return new ESRITranslate();
				case Utils.TOOL_NAME_MPTranslate:
					return new USGSMPTranslate();
				case Utils.TOOL_NAME_XSLTransform:
					return new XSLTranslator();
				case Utils.TOOL_NAME_AIMSPUBLISH:
					return new IMSMDPublisher();
				case Utils.TOOL_NAME_IMPORT_METADATA:
					return new ImportMetadata();
			}
			return null;
		}
	}
}
