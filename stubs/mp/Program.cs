// Stand-in for the metadata parser (mp.exe) of the host's install folder: a plain replacement so the project's code runs; not the real product.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace MetadataParser
{
	// mp [-c config] [-e errors] [-x|-h|-t|-f|-s|-d output] input
	public static class Program
	{
		public static int Main(string[] args)
		{
			string errFile = null;
			try
			{
				string config = null, flag = null, output = null, input = null;
				for (int i = 0; i < args.Length; i++)
				{
					string a = args[i];
					if (a.Length == 2 && a[0] == '-')
					{
						if (i + 1 >= args.Length)
							throw new ArgumentException("missing value after " + a);
						string v = args[++i];
						if (a == "-c")
							config = v;
						else if (a == "-e")
							errFile = v;
						else if ("xhtfsd".IndexOf(a[1]) >= 0 && flag == null)
						{
							flag = a;
							output = v;
						}
						else
							throw new ArgumentException("unknown or repeated option " + a);
					}
					else if (input == null)
						input = a;
					else
						throw new ArgumentException("unexpected argument " + a);
				}
				if (input == null)
					throw new ArgumentException("usage: mp [-c config] [-e errors] [-x|-h|-t|-f|-s|-d output] input");
				if (config != null && !File.Exists(Local(config)))
					throw new FileNotFoundException("config file not found: " + config);
				if (flag != null && output.Length == 0)
					throw new ArgumentException("no output file after " + flag);

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(Local(input));
				XmlElement root = doc.DocumentElement;

				if (flag == "-x")
				{
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.Indent = true;
					settings.Encoding = new UTF8Encoding(false);
					using (XmlWriter w = XmlWriter.Create(Local(output), settings))
						doc.Save(w);
				}
				else if (flag != null)
				{
					StringBuilder sb = new StringBuilder();
					string title = WebUtility.HtmlEncode(root.Name);
					if (flag == "-h" || flag == "-f")
						sb.Append("<html><head><title>").Append(title).Append("</title></head><body>\n");
					if (flag == "-h")
						sb.Append("<ul>\n");
					if (flag == "-f")
						sb.Append("<h1>").Append(title).Append("</h1>\n");
					if (flag == "-d")
						sb.Append("Entry_ID: ").Append(Path.GetFileNameWithoutExtension(Local(input))).Append('\n');
					Write(sb, flag[1], root, 0);
					if (flag == "-h")
						sb.Append("</ul>\n");
					if (flag == "-h" || flag == "-f")
						sb.Append("</body></html>\n");
					File.WriteAllText(Local(output), sb.ToString());
				}
				if (errFile != null)
					File.WriteAllText(Local(errFile), "");
				return 0;
			}
			catch (Exception ex)
			{
				string msg = "mp: " + ex.Message + "\n";
				try
				{
					if (errFile != null)
						File.WriteAllText(Local(errFile), msg);
					else
						Console.Error.Write(msg);
				}
				catch (Exception)
				{
					Console.Error.Write(msg);
				}
				return 1;
			}
		}

		// Writes an element and its child elements in the form the flag names.
		private static void Write(StringBuilder sb, char form, XmlElement e, int depth)
		{
			string value = OwnText(e);
			string html = WebUtility.HtmlEncode(value);
			bool leaf = true;
			foreach (XmlNode n in e.ChildNodes)
				if (n is XmlElement)
					leaf = false;
			string pad = new string(' ', 2 * depth);
			switch (form)
			{
				case 't':
					sb.Append(pad).Append(e.Name).Append(':').Append(value.Length > 0 ? " " + value : "").Append('\n');
					break;
				case 'h':
					sb.Append(pad).Append("<li>").Append(e.Name).Append(value.Length > 0 ? ": " + html : "");
					sb.Append(leaf ? "</li>\n" : "\n" + pad + "<ul>\n");
					break;
				case 'f':
					if (value.Length > 0)
						sb.Append("<h2>").Append(e.Name).Append("</h2>\n<p>").Append(html).Append("</p>\n");
					break;
				case 's':
					sb.Append(pad).Append('<').Append(e.Name).Append('>').Append(html);
					sb.Append(leaf ? "" : "\n");
					break;
				case 'd':
					if (leaf && value.Length > 0)
						sb.Append(e.Name).Append(": ").Append(value).Append('\n');
					break;
			}
			foreach (XmlNode n in e.ChildNodes)
				if (n is XmlElement)
					Write(sb, form, (XmlElement)n, depth + 1);
			if (form == 'h' && !leaf)
				sb.Append(pad).Append("</ul></li>\n");
			if (form == 's')
				sb.Append(leaf ? "" : pad).Append("</").Append(e.Name).Append(">\n");
		}

		// The element's own text (its text children, not its descendants'), trimmed.
		private static string OwnText(XmlElement e)
		{
			StringBuilder sb = new StringBuilder();
			foreach (XmlNode n in e.ChildNodes)
				if (n is XmlCharacterData && !(n is XmlComment))
					sb.Append(n.Value);
			return sb.ToString().Trim();
		}

		// Paths may come with Windows separators; use the platform's.
		private static string Local(string path)
		{
			return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
		}
	}
}
