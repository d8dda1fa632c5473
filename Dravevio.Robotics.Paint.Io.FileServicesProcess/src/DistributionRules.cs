/*
 * Defines the XML-serializable shape of distribution rules. The root holds repeated Rule elements,
 * each with a Name attribute, a Scope, an Excludes list and any number of CopyAction and
 * MirrorAction elements that list their PartOf names. Every list field starts empty, so a rule
 * read without those elements still returns empty lists rather than null. Copy and mirror actions
 * add nothing to ActionBase; only their element names tell them apart.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
	public class Excludes
	{
		[XmlElement]
		public List<string> Exclude { get { return _exclude; } set { _exclude = value; } }
		private List<string> _exclude = new List<string>();
	}

	public class ActionBase
	{
		[XmlElement]
		public List<string> PartOf { get { return _partOf; } set { _partOf = value; } }
		private List<string> _partOf = new List<string>();
	}

	public class CopyAction : ActionBase
	{
	}

	public class MirrorAction : ActionBase
	{
	}

	public class Rule
	{
		[XmlAttribute]
		public string Name { get { return _name; } set { _name = value; } }
		private string _name;

		[XmlElement]
		public string Scope { get { return _scope; } set { _scope = value; } }
		private string _scope;

		[XmlElement]
		public Excludes Excludes { get { return _excludes; } set { _excludes = value; } }
		private Excludes _excludes = new Excludes();

		[XmlElement("CopyAction")]
		public List<CopyAction> CopyActionList { get { return _copyActionList; } set { _copyActionList = value; } }
		private List<CopyAction> _copyActionList = new List<CopyAction>();

		[XmlElement("MirrorAction")]
		public List<MirrorAction> MirrorActionList { get { return _mirrorActionList; } set { _mirrorActionList = value; } }
		private List<MirrorAction> _mirrorActionList = new List<MirrorAction>();
	}

	public class DistributionRules
	{
		[XmlElement("Rule")]
		public List<Rule> RuleList { get { return _ruleList; } set { _ruleList = value; } }
		private List<Rule> _ruleList = new List<Rule>();
	}
}
