// Stand-in for the host's translator engine model: a plain replacement so the project's code runs; not the real product.
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ESRI.ArcGIS.MetadataTranslator.Model;

namespace ESRI.ArcGIS.MetadataTranslator
{
	/// <summary>
	/// A predicate: a namespace ("" for a plain name) and a name; Solver, when set, gives its values.
	/// </summary>
	public class TypeDef
	{
		public TypeDef(string ns, string name)
		{
			Namespace = ns;
			Name = name;
		}

		public string Namespace { get; private set; }
		public string Name { get; private set; }
		public ISolver Solver { get; set; }

		/// <summary>
		/// Reads "name" (namespace "") or "prefix:name", the prefix declared by xmlns on the node or
		/// its ancestors; null when the prefix is not declared or the name is empty.
		/// </summary>
		public static TypeDef Parse(string qname, XmlNode context)
		{
			int colon = qname.IndexOf(':');
			string ns = colon < 0 ? "" : context.GetNamespaceOfPrefix(qname.Substring(0, colon));
			string name = qname.Substring(colon + 1);
			if ((0 < colon && ns.Length == 0) || colon == 0 || name.Length == 0)
			{
				return null;
			}
			return new TypeDef(ns, name);
		}

		public override string ToString()
		{
			return Namespace.Length == 0 ? Name : "{" + Namespace + "}" + Name;
		}
	}

	/// <summary>
	/// The values found for a predicate.
	/// </summary>
	public class Solutions : List<string>
	{
	}

	public interface ISolver
	{
		Solutions Solve(TypeDef predicate);
	}

	public interface IModel : ISolver
	{
		TracerLog Tracer { set; }
		void Assert(TypeDef predicate, string value);
		void AddRule(Rule rule);
		void EvaluateRules();
	}

	public interface IExtendLogic
	{
		void AddRelation(TypeDef predicate);
	}

	public interface IModelFactory
	{
		IModel CreateModel();
	}

	public class ModelFactory : IModelFactory
	{
		public IModel CreateModel()
		{
			return new FactModel();
		}
	}

	/// <summary>
	/// A test a validator makes of the model; ToString names it.
	/// </summary>
	public interface IExpression
	{
		bool Evaluate(ISolver solver);
	}

	public interface IValidationObserver
	{
		void StartValidation(string source);
		/// <summary>Called before each test; false skips it.</summary>
		bool TestValidation(IExpression expr);
		/// <summary>Called for each failed test; false stops the validation.</summary>
		bool ValidationFailed(IExpression expr);
		void EndValidation();
	}

	public static class MD5
	{
		/// <summary>
		/// The lower-case hex MD5 of the text's UTF-8 bytes.
		/// </summary>
		public static string GenerateDigest(string text)
		{
			StringBuilder hex = new StringBuilder();
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
				{
					hex.Append(b.ToString("x2"));
				}
			}
			return hex.ToString();
		}
	}
}

namespace ESRI.ArcGIS.MetadataTranslator.Model
{
	/// <summary>
	/// A rule: Predicate gets every value of From.
	/// </summary>
	public class Rule
	{
		public Rule(TypeDef predicate, TypeDef from)
		{
			Predicate = predicate;
			From = from;
		}

		public TypeDef Predicate { get; private set; }
		public TypeDef From { get; private set; }
	}

	/// <summary>
	/// Facts by predicate, each predicate's values once and in the order asserted, plus the
	/// relations whose solvers give values and the rules EvaluateRules applies.
	/// </summary>
	public class FactModel : IModel, IExtendLogic
	{
		private Dictionary<string, Solutions> facts = new Dictionary<string, Solutions>();
		private Dictionary<string, TypeDef> relations = new Dictionary<string, TypeDef>();
		private List<Rule> rules = new List<Rule>();
		private TracerLog tracer;

		public TracerLog Tracer
		{
			set { tracer = value; }
		}

		public void Assert(TypeDef predicate, string value)
		{
			if (Add(predicate, value))
			{
				Trace("fact " + predicate + " = " + value);
			}
		}

		public void AddRule(Rule rule)
		{
			rules.Add(rule);
		}

		public void AddRelation(TypeDef predicate)
		{
			relations[predicate.ToString()] = predicate;
		}

		public Solutions Solve(TypeDef predicate)
		{
			Solutions values = new Solutions();
			Solutions held;
			TypeDef relation;
			if (facts.TryGetValue(predicate.ToString(), out held))
			{
				values.AddRange(held);
			}
			if (relations.TryGetValue(predicate.ToString(), out relation))
			{
				values.AddRange(relation.Solver.Solve(relation));
			}
			return values;
		}

		/// <summary>
		/// Applies the rules until none adds a value, so chained rules work in any order.
		/// </summary>
		public void EvaluateRules()
		{
			bool added = true;
			while (added)
			{
				added = false;
				foreach (Rule rule in rules)
				{
					foreach (string value in Solve(rule.From))
					{
						if (Add(rule.Predicate, value))
						{
							Trace("rule " + rule.Predicate + " from " + rule.From + ": " + value);
							added = true;
						}
					}
				}
			}
		}

		private bool Add(TypeDef predicate, string value)
		{
			Solutions values;
			if (!facts.TryGetValue(predicate.ToString(), out values))
			{
				facts[predicate.ToString()] = values = new Solutions();
			}
			if (values.Contains(value))
			{
				return false;
			}
			values.Add(value);
			return true;
		}

		private void Trace(string message)
		{
			if (tracer != null)
			{
				tracer.Trace(message);
			}
		}
	}
}

namespace ESRI.ArcGIS.MetadataTranslator.BuiltIns
{
	/// <summary>
	/// Solves its predicate with the base64 text of the source metadata it was made with. The file
	/// name, description and digest describe that source; nothing here reads them.
	/// </summary>
	public class Base64SourcePredicate : ISolver
	{
		private string text;

		public Base64SourcePredicate(string text, string fileName, string description, string digest)
		{
			this.text = text;
		}

		public Solutions Solve(TypeDef predicate)
		{
			return new Solutions { text };
		}
	}
}
