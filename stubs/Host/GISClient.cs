// Stand-in for the host's IMS client types: a plain replacement so the project's code runs; not the real product.
using System;
using System.Net;
using System.Text;

namespace ESRI.ArcGIS.GISClient
{
	public interface IIMSServiceDescription
	{
		string UserName { get; set; }
		string Password { get; set; }
		string URL { get; set; }
		string Name { get; set; }
	}

	public interface IIMSAxlRequest
	{
		// Only the request is used; the other arguments are accepted as the callers pass them.
		string SendAxlRequest(string request, bool option1, string option2, bool option3, bool option4);
	}

	// Posts an ARCXML request to URL?ServiceName=Name and returns the reply's text.
	public class IMSServiceNameClass : IIMSServiceDescription, IIMSAxlRequest
	{
		public string UserName { get; set; }
		public string Password { get; set; }
		public string URL { get; set; }
		public string Name { get; set; }

		public string SendAxlRequest(string request, bool option1, string option2, bool option3, bool option4)
		{
			using (WebClient client = new WebClient())
			{
				client.Encoding = Encoding.UTF8;
				client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
				if (!string.IsNullOrEmpty(Name))
				{
					client.QueryString["ServiceName"] = Name;
				}
				if (!string.IsNullOrEmpty(UserName))
				{
					string pair = UserName + ":" + (Password ?? "");
					client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pair));
				}
				return client.UploadString(URL, "POST", request);
			}
		}
	}
}
