// Stand-in for the host's runtime lookup: the install folder comes from the environment variable
// GP_INSTALL_DIR; not the real product.
using System;
using System.IO;

namespace ESRI.ArcGIS
{
	public class RuntimeInfo
	{
		public string Path { get; set; }
	}

	public static class RuntimeManager
	{
		public static RuntimeInfo ActiveRuntime
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GP_INSTALL_DIR");
				if (!string.IsNullOrEmpty(path) && !path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				{
					path += System.IO.Path.DirectorySeparatorChar;
				}
				return new RuntimeInfo { Path = string.IsNullOrEmpty(path) ? null : path };
			}
		}
	}
}
