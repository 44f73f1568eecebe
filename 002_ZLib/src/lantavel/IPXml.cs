/*
 * Declares a contract for writing an object into an XmlNode and reading it back from a parent
 * node, each returning an XmlNode.
 */
using System.Xml;

namespace lantavel
{
  public interface IPXml
  {
    XmlNode Save(XmlNode xn);
    XmlNode Restore(XmlNode parent_xn);
  }
}
