// Stand-in for the host's translator engine template generator: a plain replacement so the project's code runs; not the real product.
using System.IO;
using System.Xml;

namespace ESRI.ArcGIS.MetadataTranslator.Template
{
	/// <summary>
	/// The template's file: a rooted path stays, a relative one is taken under the working path.
	/// </summary>
	public class TemplateUrl
	{
		public TemplateUrl(string workingPath, string template)
		{
			Path = System.IO.Path.Combine(workingPath, template);
		}

		public string Path { get; private set; }
	}

	public interface ITemplateNode
	{
		string Name { get; }
	}

	public class TemplateElement : ITemplateNode
	{
		public TemplateElement(XmlElement element)
		{
			Element = element;
		}

		public XmlElement Element { get; private set; }

		public string Name
		{
			get { return Element.Name; }
		}
	}

	/// <summary>
	/// A template element with a goal attribute: the predicate whose values it is written with.
	/// </summary>
	public class GoalNode : TemplateElement
	{
		public GoalNode(XmlElement element) : base(element)
		{
		}

		public string Goal
		{
			get { return Element.GetAttribute("goal"); }
		}

		public bool Required
		{
			get { return Element.GetAttribute("required") == "true"; }
		}
	}

	/// <summary>
	/// The Generator's calls; a false answer stops the generation.
	/// </summary>
	public interface IGeneratorObserver
	{
		void GenerateElement(TemplateElement elem);
		void GenerateGoal(GoalNode goal, Solutions solutions);
		bool FailedGoal(GoalNode goal);
		bool GenerateRequiredFailure(ITemplateNode node, string variableName);
		bool GenerateError(Generator.ErrorCode errorCode, ITemplateNode node, Solutions solutions);
	}

	/// <summary>
	/// Writes a template: each element is copied with its text and attributes (goal and required
	/// left out); an element with goal="predicate" is written once for each value of the
	/// predicate, the value as its only content; with no value it is left out.
	/// </summary>
	public class Generator
	{
		public enum ErrorCode
		{
			InvalidGoal,
		}

		private XmlWriter writer;

		public Generator(XmlWriter writer)
		{
			this.writer = writer;
		}

		public IGeneratorObserver Observer { get; set; }
		public ISolver Solver { get; set; }

		public void Generate(TemplateUrl template)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(template.Path);
			writer.WriteStartDocument();
			Write(doc.DocumentElement);
			writer.WriteEndDocument();
			writer.Flush();
		}

		private bool Write(XmlElement e)
		{
			if (!e.HasAttribute("goal"))
			{
				Observer.GenerateElement(new TemplateElement(e));
				WriteStart(e);
				foreach (XmlNode child in e.ChildNodes)
				{
					if (child is XmlText || child is XmlCDataSection)
					{
						writer.WriteString(child.Value);
					}
					else if (child is XmlElement && !Write((XmlElement)child))
					{
						return false;
					}
				}
				writer.WriteEndElement();
				return true;
			}

			GoalNode goal = new GoalNode(e);
			TypeDef predicate = TypeDef.Parse(goal.Goal, e);
			if (predicate == null)
			{
				return Observer.GenerateError(ErrorCode.InvalidGoal, goal, new Solutions());
			}
			Solutions values = Solver.Solve(predicate);
			if (values.Count == 0)
			{
				return Observer.FailedGoal(goal) && (!goal.Required || Observer.GenerateRequiredFailure(goal, predicate.ToString()));
			}
			Observer.GenerateGoal(goal, values);
			foreach (string value in values)
			{
				WriteStart(e);
				writer.WriteString(value);
				writer.WriteEndElement();
			}
			return true;
		}

		private void WriteStart(XmlElement e)
		{
			writer.WriteStartElement(e.Prefix, e.LocalName, e.NamespaceURI);
			foreach (XmlAttribute a in e.Attributes)
			{
				if (a.NamespaceURI != "http://www.w3.org/2000/xmlns/" && !(a.NamespaceURI.Length == 0 && (a.LocalName == "goal" || a.LocalName == "required")))
				{
					writer.WriteAttributeString(a.Prefix, a.LocalName, a.NamespaceURI, a.Value);
				}
			}
		}
	}

	/// <summary>
	/// Logs each call and remembers errors in HasErrors; with stopOnError an error stops the generation.
	/// </summary>
	public class GeneratorObserverLog : IGeneratorObserver
	{
		private ILog log;
		private bool stopOnError;

		public GeneratorObserverLog(ILog log, bool stopOnError)
		{
			this.log = log;
			this.stopOnError = stopOnError;
		}

		public bool HasErrors { get; private set; }

		public static string GetErrorMessage(Generator.ErrorCode errorCode, ITemplateNode node, Solutions solutions)
		{
			return "Template error " + errorCode + " at <" + node.Name + ">" + (node is GoalNode ? " goal \"" + ((GoalNode)node).Goal + "\"" : "") + ".";
		}

		public static string GetRequiredErrorMessage(ITemplateNode node, string variableName)
		{
			return "Required value missing: " + variableName + " for <" + node.Name + ">.";
		}

		public void GenerateElement(TemplateElement elem)
		{
			log.Debug("element <" + elem.Name + ">");
		}

		public void GenerateGoal(GoalNode goal, Solutions solutions)
		{
			log.Debug("goal " + goal.Goal + ": " + solutions.Count + " value(s)");
		}

		public bool FailedGoal(GoalNode goal)
		{
			log.Info("no value for goal " + goal.Goal);
			return true;
		}

		public bool GenerateRequiredFailure(ITemplateNode node, string variableName)
		{
			return Fail(GetRequiredErrorMessage(node, variableName));
		}

		public bool GenerateError(Generator.ErrorCode errorCode, ITemplateNode node, Solutions solutions)
		{
			return Fail(GetErrorMessage(errorCode, node, solutions));
		}

		private bool Fail(string message)
		{
			HasErrors = true;
			log.Error(message);
			return !stopOnError;
		}
	}
}
