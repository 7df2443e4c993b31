// Stand-in for the host's translator engine validation: a plain replacement so the project's code runs; not the real product.
using System.Collections.Generic;
using System.Xml;

namespace ESRI.ArcGIS.MetadataTranslator.Schema
{
	/// <summary>
	/// True when the predicate has a value.
	/// </summary>
	public class RequiredPredicate : IExpression
	{
		private TypeDef predicate;

		public RequiredPredicate(TypeDef predicate)
		{
			this.predicate = predicate;
		}

		public bool Evaluate(ISolver solver)
		{
			return 0 < solver.Solve(predicate).Count;
		}

		public override string ToString()
		{
			return "required " + predicate;
		}
	}

	/// <summary>
	/// A validator file: &lt;validator&gt;&lt;required predicate="title"/&gt;...&lt;/validator&gt;.
	/// </summary>
	public class Validator
	{
		private string path;
		private List<IExpression> tests = new List<IExpression>();

		public Validator(string path)
		{
			this.path = path;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(path);
			foreach (XmlElement e in doc.DocumentElement.SelectNodes("*"))
			{
				TypeDef predicate = TypeDef.Parse(e.GetAttribute("predicate"), e);
				if (e.Name != "required" || predicate == null)
				{
					throw new XmlException("Not a validator entry in " + path + ": " + e.OuterXml);
				}
				tests.Add(new RequiredPredicate(predicate));
			}
		}

		/// <summary>
		/// Tests the model; false when the observer stopped the validation.
		/// </summary>
		public bool Validate(ISolver model, IValidationObserver observer)
		{
			bool go = true;
			observer.StartValidation(path);
			foreach (IExpression test in tests)
			{
				if (observer.TestValidation(test) && !test.Evaluate(model) && !observer.ValidationFailed(test))
				{
					go = false;
					break;
				}
			}
			observer.EndValidation();
			return go;
		}
	}

	/// <summary>
	/// Records failures in HasError; with stopOnError the first failure stops the validation.
	/// </summary>
	public class ValidationErrors : IValidationObserver
	{
		private bool stopOnError;

		public ValidationErrors(bool stopOnError)
		{
			this.stopOnError = stopOnError;
		}

		public bool HasError { get; private set; }

		public void StartValidation(string source)
		{
		}

		public bool TestValidation(IExpression expr)
		{
			return true;
		}

		public bool ValidationFailed(IExpression expr)
		{
			HasError = true;
			return !stopOnError;
		}

		public void EndValidation()
		{
		}
	}
}
