/*
 * Static helpers that build an XmlDocument and read typed values back out of it. Numbers are
 * written with invariant-culture formatting, and the readers parse them back the same way. Most
 * readers come in pairs: a strict form that throws when the attribute, child or text is missing or
 * cannot be parsed, and an overload taking a default that calls the strict form and returns the
 * default on any exception. A Matrix4 is stored as a node with Translation and EulerZYX children,
 * each holding x, y and z attributes, and ReadAttributeMatrix4 rebuilds the matrix from those two
 * children. The class has no fields, so every method works only on its arguments.
 */
using System;
using System.Linq;
using System.Xml;
using DRAVEVIO.Robotics.Math;
using System.Globalization;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WorkobjectConnections
{
	/// <summary>
	/// Tools for manipulating XML files
	/// </summary>
	public class XmlHelper
		{
		/// <summary>
		/// Write the invariant part of XML header
		/// </summary>
		public static void WriteDeclaration(XmlDocument dom)
			{
			// The declaration is appended straight to the document, so this belongs before the
			// root element is added; an XML declaration has to be the document's first node.
			XmlDeclaration declaration = dom.CreateXmlDeclaration("1.0", "utf-8", null);
			dom.AppendChild(declaration);
			}

		/// <summary>
		/// Add an empty node with the given node name
		/// </summary>
		public static XmlElement AddElement(XmlDocument dom, XmlElement parentNode, string elementName)
			{
			// The inner call already marks an empty value as IsEmpty, so the element is written as
			// a self-closing tag; if elementName or dom is null the inner call returns null and
			// this line throws NullReferenceException.
			XmlElement node = AddElement(dom, parentNode, elementName, "");
			node.IsEmpty = true;
			return node;
			}
		/// <summary>
		/// Add or Create an element node
		/// </summary>
		public static XmlElement AddElement(XmlDocument dom, XmlElement parentNode, string elementName, string value)
			{
			// A null name or document yields null instead of an exception; a null or empty value
			// is allowed and gives an empty element.
			if (elementName == null || dom == null)
				return null;
			XmlElement node = dom.CreateElement(elementName);
			// InnerText stores the value as text, so markup characters in it are escaped rather
			// than parsed.
			node.InnerText = value;
			// IsEmpty makes the element serialize as <Name/> rather than <Name></Name>.
			if (string.IsNullOrEmpty(value))
				node.IsEmpty = true;
			// With no parent the element is appended to the document itself and becomes its root;
			// a document holds only one root element, so a second parentless call throws.
			if(parentNode!=null)
				{
				parentNode.AppendChild(node);
				}
			else
				dom.AppendChild(node);
			return node;
			}
		public static XmlElement AddElement(XmlDocument dom, XmlElement parentNode,  string elementName, bool value)
			{
			// bool.ToString gives "True" or "False" with a capital letter, unlike the bool
			// AddAttribute overload, which lowercases; Boolean.Parse in the readers accepts both.
			return AddElement(dom, parentNode, elementName, value.ToString());
			}
		public static XmlElement AddElement(XmlDocument dom, XmlElement parentNode, string elementName, int value)
			{
			// Invariant formatting keeps output independent of the machine's locale, so the
			// invariant parsers in this class can read it back.
			return AddElement(dom, parentNode, elementName, value.ToString(CultureInfo.InvariantCulture));
			}
		public static XmlElement AddElement(XmlDocument dom, XmlElement parentNode, string elementName, uint value)
			{
			return AddElement(dom, parentNode, elementName, value.ToString(CultureInfo.InvariantCulture));
			}
		public static XmlElement AddElement(XmlDocument dom, XmlElement parentNode, string elementName, double value)
			{
			// With InvariantCulture, 1.5 is written as "1.5" and never "1,5", whatever the system
			// locale.
			return AddElement(dom, parentNode, elementName, value.ToString(CultureInfo.InvariantCulture));
			}
		public static XmlElement AddElement(XmlDocument dom, XmlElement parentNode, string elementName, float value)
			{
			return AddElement(dom, parentNode, elementName, value.ToString(CultureInfo.InvariantCulture));
			}

		public static bool AddAttribute(XmlDocument dom, XmlNode parentNode, string attributeName, bool value)
			{
			// Lowercased to "true" or "false"; ReadAttributeBool parses this case-insensitively.
			return AddAttribute(dom, parentNode, attributeName, value.ToString().ToLower());
			}
		public static bool AddAttribute(XmlDocument dom, XmlNode parentNode, string attributeName, int value)
			{
			return AddAttribute(dom, parentNode, attributeName, value.ToString(CultureInfo.InvariantCulture));
			}
		public static bool AddAttribute(XmlDocument dom, XmlNode parentNode, string attributeName, double value)
			{
			return AddAttribute(dom, parentNode, attributeName, value.ToString(CultureInfo.InvariantCulture));
			}
		public static bool AddAttribute(XmlDocument dom, XmlNode parentNode, string attributeName, float value)
			{
			return AddAttribute(dom, parentNode, attributeName, value.ToString(CultureInfo.InvariantCulture));
			}
		public static bool AddAttribute(XmlDocument dom, XmlNode parentNode, string attributeName, string value)
			{
			// Returns false whenever nothing was attached: a null name, a null document or a null
			// parent.
			if (attributeName == null || dom == null)
				return false;
			XmlAttribute attr = dom.CreateAttribute(attributeName);
			attr.InnerText = value;
			// If the parent already has an attribute of this name, Append removes the old one and
			// adds the new one.
			if (parentNode != null)
				parentNode.Attributes.Append(attr);
			else
				return false;
			return true;
			}

		/// <summary>
		/// Read an XML node and return its element value
		/// </summary>
		public static string ReadElementValue(XmlNode node)
			{
			// InnerText joins the text of all descendants, so for an element with children this is
			// their combined text; a null node gives an empty string.
			try
				{
				if (node != null)
					return node.InnerText;
				return string.Empty;
				}
			catch (Exception ex)
				{
				return string.Empty;
				}
			}
		/// <summary>
		/// Read an XML element and return its value of the specified attribute name
		/// </summary>
		public static string ReadAttributeValue(XmlNode node,string attriName)
			{
			try
				{
				// The attribute lookup is case-sensitive, and a null node, a node with no
				// attribute collection and a missing attribute all return an empty string, just
				// like an attribute that is present but empty.
				if (node != null && node.Attributes != null && node.Attributes[attriName] != null)
					return node.Attributes[attriName].InnerText;
				return string.Empty;
				}
			catch (Exception ex)
				{
				return string.Empty;
				}
			}

		/// <summary>
		/// Find the direct child node with a given name regardless of its position
		/// </summary>
		public static XmlNode FindChildNode(XmlNode node, string childElementName)
			{
			if (node == null)
				return null;
			// The name is evaluated as an XPath expression relative to node, so a plain name
			// matches only direct children and the first match in document order is returned, or
			// null if none matches.
			return node.SelectSingleNode(childElementName);
			}

		/// <summary>
		/// Find all direct child nodes with the the given element name regardless of their positions
		/// </summary>
		public static XmlNodeList FindChildNodes(XmlNode node, string childElementName)
			{
			if (node == null)
				return null;
			// All matching direct children come back in document order; the result is an empty
			// list when none match, and null only when node is null.
			return node.SelectNodes(childElementName);
			}

		/// <summary>
		/// Add the internal parameters (elements and attributes) of the given Matrix4 object
		/// as the child nodes Translation and EulerZYX of the given node
		/// </summary>
		public static void AddAttributeMatrix4(XmlDocument dom, XmlElement matNode, Matrix4 mat)
			{
			// ReadAttributeMatrix4 looks for exactly these child names, Translation and EulerZYX,
			// so they must stay in step with it.
			XmlElement translationNode = AddElement(dom, matNode, "Translation");
			AddAttributeVector3(dom, translationNode, mat.Translation);
			XmlElement rotationNode = AddElement(dom, matNode, "EulerZYX");
			AddAttributeVector3(dom, rotationNode, mat.EulerZYX);
			}
		/// <summary>
		/// Read the internal parameters (elements and attributes) of the given Matrix4 node
		/// and return the object represented by the XML node
		/// </summary>
		public static Matrix4 ReadAttributeMatrix4(XmlElement matNode)
			{
			Vector3 position = new Vector3();
			Vector3 rotation = new Vector3();
			if (matNode != null)
				{
				// Children with other names are skipped, and if a name repeats, the last
				// occurrence wins; a missing child leaves that vector as constructed by new
				// Vector3().
				foreach (XmlNode subNode in matNode.ChildNodes)
					{
					switch (subNode.Name)
						{
						case "Translation":
							position = ReadAttributeVector3(subNode as XmlElement);
							break;
						case "EulerZYX":
							rotation = ReadAttributeVector3(subNode as XmlElement);
							break;
						}
					}
				}
			// A null matNode gives a matrix built from two default-constructed vectors.
			return new Matrix4(position, rotation);
			}


		/// <summary>
		/// Add the x, y and z values of the given Vector3 as attributes of the given node
		/// </summary>
		public static void AddAttributeVector3(XmlDocument dom, XmlElement vecNode, Vector3 vec)
			{
			// Lowercase names are written; ReadAttributeVector3 also accepts them in upper case.
			AddAttribute(dom, vecNode, "x", vec.x);
			AddAttribute(dom, vecNode, "y", vec.y);
			AddAttribute(dom, vecNode, "z", vec.z);
			}
		/// <summary>
		/// Read the internal parameters (elements and attributes) of the geven Vector3 node
		/// and return the object represented by the XML node
		/// </summary>
		public static Vector3 ReadAttributeVector3(XmlElement vecNode)
			{
			Vector3 v = new Vector3();
			// Any exception is swallowed, so a partly read vector can be returned: with x="1" and
			// no y attribute, v.x is 1 while y and z keep their constructed values.
			try
				{
				if (vecNode != null)
					{
					// Upper case is tried first, and whichever case matches the x attribute is
					// also used for y and z; with X present but lowercase y, the Y lookup is null
					// and the read stops there.
					if (vecNode.Attributes["X"] != null)
						{
						v.x = Double.Parse(vecNode.Attributes["X"].InnerText, CultureInfo.InvariantCulture);
						v.y = Double.Parse(vecNode.Attributes["Y"].InnerText, CultureInfo.InvariantCulture);
						v.z = Double.Parse(vecNode.Attributes["Z"].InnerText, CultureInfo.InvariantCulture);
						}
					else if (vecNode.Attributes["x"] != null)
						{
						v.x = Double.Parse(vecNode.Attributes["x"].InnerText, CultureInfo.InvariantCulture);
						v.y = Double.Parse(vecNode.Attributes["y"].InnerText, CultureInfo.InvariantCulture);
						v.z = Double.Parse(vecNode.Attributes["z"].InnerText, CultureInfo.InvariantCulture);
						}
					}
				}
			catch (Exception)
				{
				}
			return v;
			}

		/// <summary>
		/// Add the u and v values of the given Vector2 as the attributes x and y of the given node
		/// </summary>
		public static void AddAttributeVector2(XmlDocument dom, XmlElement vecNode, Vector2 vec)
			{
			// The u and v components are written as attributes x and y, which ReadAttributeVector2
			// maps back to u and v.
			AddAttribute(dom, vecNode, "x", vec.u);
			AddAttribute(dom, vecNode, "y", vec.v);
			}
		/// <summary>
		/// Read the internal parameters (elements and attributes) of the geven Vector2 node
		/// and return the object represented by the XML node
		/// </summary>
		public static Vector2 ReadAttributeVector2(XmlElement vecNode)
			{
			// Unlike ReadAttributeVector3 there is no try/catch here, so a missing Y or unparsable
			// text throws to the caller.
			Vector2 v = new Vector2();
			if (vecNode != null)
				{
				if (vecNode.Attributes["X"] != null)
					{
					v.u = Double.Parse(vecNode.Attributes["X"].InnerText, CultureInfo.InvariantCulture);
					v.v = Double.Parse(vecNode.Attributes["Y"].InnerText, CultureInfo.InvariantCulture);
					}
				else if(vecNode.Attributes["x"]!=null)// the read method is case sensitive
					{
					v.u = Double.Parse(vecNode.Attributes["x"].InnerText, CultureInfo.InvariantCulture);
					v.v = Double.Parse(vecNode.Attributes["y"].InnerText, CultureInfo.InvariantCulture);
					}
				}
			return v;
			}
		/// <summary>
		/// Throws when the attribute is missing and lets parse errors through; a null node throws
		/// NullReferenceException from node.Attributes.
		/// </summary>
		public static bool ReadAttributeBool(XmlNode node, string attributeName)
			{
			bool value = false;
			XmlAttribute attr = null;
			try
				{
				attr = node.Attributes[attributeName];
				if (attr == null)
					{
					throw new Exception("Node: " + node.Name + " does not contain attribute " + attributeName + "!");
					}
				value = Boolean.Parse(attr.InnerText);
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		/// <summary>
		/// Negative text such as "-1", or values above uint.MaxValue, make uint.Parse throw
		/// OverflowException.
		/// </summary>
		public static uint ReadAttributeUInt(XmlNode node, string attributeName)
			{
			uint value = 0;
			XmlAttribute attr = null;
			try
				{
				attr = node.Attributes[attributeName];
				if (attr == null)
					{
					throw new Exception("Node: " + node.Name + " does not contain attribute " + attributeName + "!");
					}
				value = uint.Parse(attr.InnerText, CultureInfo.InvariantCulture);
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		public static int ReadAttributeInt(XmlNode node, string attributeName)
			{
			int value = 0;
			XmlAttribute attr = null;
			try
				{
				attr = node.Attributes[attributeName];
				if (attr == null)
					{
					throw new Exception("Node: " + node.Name + " does not contain attribute " + attributeName + "!");
					}
				value = int.Parse(attr.InnerText, CultureInfo.InvariantCulture);
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		public static float ReadAttributeFloat(XmlNode node, string attributeName)
			{
			float value = 0;
			XmlAttribute attr = null;
			try
				{
				attr = node.Attributes[attributeName];
				if (attr == null)
					{
					throw new Exception("Node: " + node.Name + " does not contain attribute " + attributeName + "!");
					}
				value = float.Parse(attr.InnerText, CultureInfo.InvariantCulture);
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		public static double ReadAttributeDouble(XmlNode node, string attributeName)
			{
			double value = 0;
			XmlAttribute attr = null;
			try
				{
				attr = node.Attributes[attributeName];
				if (attr == null)
					{
					throw new Exception("Node: " + node.Name + " does not contain attribute " + attributeName + "!");
					}
				value = double.Parse(attr.InnerText, CultureInfo.InvariantCulture);
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		/// <summary>
		/// An attribute that is present but empty returns an empty string; only a missing attribute
		/// throws.
		/// </summary>
		public static string ReadAttributeString(XmlNode node, string attributeName)
			{
			string value = string.Empty;
			XmlAttribute attr = null;
			try
				{
				attr = node.Attributes[attributeName];
				if (attr == null)
					{
					throw new Exception("Node: " + node.Name + " does not contain attribute " + attributeName + "!");
					}
				value = attr.InnerText;
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		/// <summary>
		/// Any failure, whether a missing attribute, a null node or text such as "yes" that
		/// Boolean.Parse rejects, returns defaultValue.
		/// </summary>
		public static bool ReadAttributeBool(XmlNode node, string attributeName, bool defaultValue)
			{
			try
				{
				return ReadAttributeBool(node, attributeName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static uint ReadAttributeUInt(XmlNode node, string attributeName, uint defaultValue)
			{
			try
				{
				return ReadAttributeUInt(node, attributeName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static int ReadAttributeInt(XmlNode node, string attributeName, int defaultValue)
			{
			try
				{
				return ReadAttributeInt(node, attributeName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static float ReadAttributeFloat(XmlNode node, string attributeName, float defaultValue)
			{
			try
				{
				return ReadAttributeFloat(node, attributeName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static double ReadAttributeDouble(XmlNode node, string attributeName, double defaultValue)
			{
			try
				{
				return ReadAttributeDouble(node, attributeName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		/// <summary>
		/// The default is returned only when reading throws, such as for a missing attribute or
		/// null node; an attribute that is present but empty gives an empty string, unlike
		/// ReadChildString with a default, which substitutes on empty text.
		/// </summary>
		public static string ReadAttributeString(XmlNode node, string attributeName, string defaultValue)
			{
			try
				{
				return ReadAttributeString(node, attributeName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}

		/// <summary>
		/// The ReadElement methods parse only node.FirstChild's text, normally the element's text
		/// node, not the element's full InnerText; a childless element makes FirstChild null, and
		/// that failure is rethrown as a generic Exception.
		/// </summary>
		public static bool ReadElementBool(XmlNode node)
			{
			bool value = false;
			try
				{
				// For <Flag>true</Flag> the first child is the text node "true", so this returns
				// true.
				value = Boolean.Parse(node.FirstChild.InnerText);
				}
			catch (Exception ex)
				{
				// With a null node, building this message itself throws NullReferenceException,
				// which the default overloads still catch.
				throw new Exception("The node value: " + node.InnerText + "is not valid for conversion!");
				}
			return value;
			}
		public static int ReadElementInt(XmlNode node)
			{
			int value = 0;
			try
				{
				value = int.Parse(node.FirstChild.InnerText, CultureInfo.InvariantCulture);
				}
			catch (Exception ex)
				{
				throw new Exception("The node value: " + node.InnerText + "is not valid for conversion!");
				}
			return value;
			}
		public static float ReadElementFloat(XmlNode node)
			{
			float value = 0;
			try
				{
				value = float.Parse(node.FirstChild.InnerText, CultureInfo.InvariantCulture);
				}
			catch (Exception ex)
				{
				throw new Exception("The node value: " + node.InnerText + "is not valid for conversion!");
				}
			return value;
			}
		public static double ReadElementDouble(XmlNode node)
			{
			double value = 0;
			try
				{
				value = double.Parse(node.FirstChild.InnerText, CultureInfo.InvariantCulture);
				}
			catch (Exception ex)
				{
				throw new Exception("The node value: " + node.InnerText + "is not valid for conversion!");
				}
			return value;
			}
		public static string ReadElementString(XmlNode node)
			{
			string value = string.Empty;
			try
				{
				// Unlike the numeric element readers, a null node or a childless element gives an
				// empty string rather than an exception.
				if (node == null || node.FirstChild == null)
					return value;
				value = node.FirstChild.InnerText;
				}
			catch (Exception ex)
				{
				throw new Exception("The node value: " + node.InnerText + "is not valid for conversion!");
				}
			return value;
			}
		public static bool ReadElementBool(XmlNode node, bool defaultValue)
			{
			try
				{
				return ReadElementBool(node);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static int ReadElementInt(XmlNode node, int defaultValue)
			{
			try
				{
				return ReadElementInt(node);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static float ReadElementFloat(XmlNode node, float defaultValue)
			{
			try
				{
				return ReadElementFloat(node);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static double ReadElementDouble(XmlNode node, double defaultValue)
			{
			try
				{
				return ReadElementDouble(node);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		/// <summary>
		/// Because the strict version already returns an empty string for null or childless nodes,
		/// the default is used only when reading actually throws.
		/// </summary>
		public static string ReadElementString(XmlNode node, string defaultValue)
			{
			try
				{
				return ReadElementString(node);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}

		/// <summary>
		/// The ReadChild methods find the first direct child with the given name through
		/// FindChildNode and parse that child's whole InnerText; a missing child throws, and a null
		/// node throws NullReferenceException while the message is built.
		/// </summary>
		public static bool ReadChildBool(XmlNode node, string childElementName)
			{
			bool value = false;
			try
				{
				XmlNode child = FindChildNode(node, childElementName);
				if (child != null)
					{
					value = Boolean.Parse(child.InnerText);
					}
				else
					{
					throw new Exception("The node: " + node.Name + " does not contain child node: " + childElementName);
					}
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		public static int ReadChildInt(XmlNode node, string childElementName)
			{
			int value = 0;
			try
				{
				XmlNode child = FindChildNode(node, childElementName);
				if (child != null)
					{
					// int.Parse allows leading and trailing white space, so <Count> 42 </Count>
					// gives 42.
					value = int.Parse(child.InnerText, CultureInfo.InvariantCulture);
					}
				else
					{
					throw new Exception("The node: " + node.Name + " does not contain child node: " + childElementName);
					}
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		public static uint ReadChildUint(XmlNode node, string childElementName)
			{
			uint value = 0;
			try
				{
				XmlNode child = FindChildNode(node, childElementName);
				if (child != null)
					{
					// Text such as "-5" or anything above uint.MaxValue makes uint.Parse throw
					// OverflowException.
					value = uint.Parse(child.InnerText, CultureInfo.InvariantCulture);
					}
				else
					{
					throw new Exception("The node: " + node.Name + " does not contain child node: " + childElementName);
					}
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		public static float ReadChildFloat(XmlNode node, string childElementName)
			{
			float value = 0;
			try
				{
				XmlNode child = FindChildNode(node, childElementName);
				if (child != null)
					{
					value = float.Parse(child.InnerText, CultureInfo.InvariantCulture);
					}
				else
					{
					throw new Exception("The node: " + node.Name + " does not contain child node: " + childElementName);
					}
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		public static double ReadChildDouble(XmlNode node, string childElementName)
			{
			double value = 0;
			try
				{
				XmlNode child = FindChildNode(node, childElementName);
				if (child != null)
					{
					value = double.Parse(child.InnerText, CultureInfo.InvariantCulture);
					}
				else
					{
					throw new Exception("The node: " + node.Name + " does not contain child node: " + childElementName);
					}
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}
		/// <summary>
		/// Unlike the other ReadChild methods, a missing child or null node returns an empty string
		/// instead of throwing.
		/// </summary>
		public static string ReadChildString(XmlNode node, string childElementName)
			{
			string value = string.Empty;
			try
				{
				XmlNode child = FindChildNode(node, childElementName);
				if (child != null)
					{
					value = child.InnerText;
					}
				}
			catch (Exception ex)
				{
				throw ex;
				}
			return value;
			}

		/// <summary>
		/// Any exception from the strict read, whether a missing child, a null node or unparsable
		/// text, returns defaultValue.
		/// </summary>
		public static bool ReadChildBool(XmlNode node, string childElementName, bool defaultValue)
			{
			try
				{
				return ReadChildBool(node, childElementName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static int ReadChildInt(XmlNode node, string childElementName, int defaultValue)
			{
			try
				{
				return ReadChildInt(node,childElementName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static uint ReadChildUint(XmlNode node, string childElementName, uint defaultValue)
			{
			try
				{
				return ReadChildUint(node, childElementName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static float ReadChildFloat(XmlNode node, string childElementName, float defaultValue)
			{
			try
				{
				return ReadChildFloat(node, childElementName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static double ReadChildDouble(XmlNode node, string childElementName, double defaultValue)
			{
			try
				{
				return ReadChildDouble(node, childElementName);
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		public static string ReadChildString(XmlNode node, string childElementName, string defaultValue)
			{
			try
				{
				string value = ReadChildString(node, childElementName);
				// The default also replaces present but empty text, so <Name/> or a missing Name
				// child both give defaultValue.
				if (string.IsNullOrEmpty(value))
					{
					value = defaultValue;
					}
				return value;
				}
			catch (Exception ex)
				{
				return defaultValue;
				}
			}
		}

	}
