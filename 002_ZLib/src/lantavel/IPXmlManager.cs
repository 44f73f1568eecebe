/*
 * Stores and loads an object's IPXml fields in an XML file. IPXmlManager finds those fields by
 * reflection and lets each one save or restore itself beneath a shared root element named "xml".
 * BitFlagWithAddress and VarWithAddress write their value through XMLBase.SaveObject, then add an
 * Addr attribute, plus Bit for the flag, and read them back from an element with their Name.
 * Because every field is located by its element name, the order in which reflection returns fields
 * does not matter.
 */
using System;
using System.Reflection;
using System.Xml;

namespace lantavel
{
	/// <summary>
	/// A Boolean saved as an element named Name, with Addr and Bit attributes beside the Type and
	/// val that XMLBase writes.
	/// </summary>
	public class BitFlagWithAddress : IPXml
	{
		public Boolean Value;
		public int Address;
		public string Name;
		public int BitNumber;

		public BitFlagWithAddress(string name, int addr, int BitNum)
		{
			Name = name;
			Address = addr;
			BitNumber = BitNum;
		}

		public XmlNode Save(XmlNode xn)
		{
			XmlNode res = XMLBase.SaveObject(Value, Name, xn, typeof(Boolean));
            XmlAttribute at = res.OwnerDocument.CreateAttribute("Addr");
			at.Value = Address.ToString();
            res.Attributes.Append(at);
	
            at = res.OwnerDocument.CreateAttribute("Bit");
			at.Value = BitNumber.ToString();
            res.Attributes.Append(at);
            return res;
		}

        public XmlNode Restore(XmlNode parent_xn)
		{
			// The element must exist with a Boolean value; a missing one yields null, and casting
			// null to bool throws.
			Value = (bool)XMLBase.Restore(parent_xn, Name);
			XmlNode res = parent_xn.SelectSingleNode(Name);
			XmlAttribute at = res.Attributes["Addr"];
			string addr = at.Value;
            // Int32.Parse throws on a missing or non-numeric Addr, so restoring fails rather than
            // keeping the old address.
            Address = Int32.Parse(addr);
		
			at = res.Attributes["Bit"];
            BitNumber = Int32.Parse(at.Value);
			return res;
		}		

        public override string ToString()
        {
		    return Value + " Bit#" + BitNumber + " Addr#" + Address; 
        }

	}


	/// <summary>
	/// A value of type T saved as an element named Name with an Addr attribute; T must be one of
	/// the types XMLBase.SaveObject handles.
	/// </summary>
	public class VarWithAddress<T> : IPXml
	{
		public int Address;
		public string Name;
		public T Value;

		public VarWithAddress()
		{}

        public VarWithAddress(string name, int addr)
		{
			Name = name;
			Address = addr;
		}

		public XmlNode Save(XmlNode xn)
		{
			// Passing typeof(T) keys the saved Type on the declared type; a null Value is written
			// as NullObject with val NULL.
			XmlNode res = XMLBase.SaveObject(Value, Name, xn, typeof(T));
            XmlAttribute at = res.OwnerDocument.CreateAttribute("Addr");
			at.Value = Address.ToString();
            res.Attributes.Append(at);
			return res;
		}

        public XmlNode Restore(XmlNode parent_xn)
		{
            try 
            {
			    // Any failure to read or cast the value leaves default(T), but the element must
			    // still exist for the Addr read that follows.
			    Value = (T)XMLBase.Restore(parent_xn, Name);
            }catch{
                Value = default(T);
            }
			XmlNode res = parent_xn.SelectSingleNode(Name);
			XmlAttribute at = res.Attributes["Addr"];
			string addr = at.Value;
            Address = Int32.Parse(addr);
			return res;
		}	

		public override string ToString()
		{
            if(Value != null)
			    return Value.ToString();
            return "null";
		}	
	}


	public class IPXmlManager
	{
		/// <summary>
		/// Every instance field, public or not, whose declared type implements IPXml saves itself
		/// under parent_xn; each such field must be non-null.
		/// </summary>
		public static void Save(XmlNode parent_xn, object obj)
		{
            Type ty = obj.GetType();
            var fi = ty.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < fi.Length;i++)
            {
                FieldInfo f = fi[i];
                if (!typeof(IPXml).IsAssignableFrom(f.FieldType))
                    continue;
                IPXml xml_elem = (IPXml)f.GetValue(obj);
                xml_elem.Save(parent_xn);
            }
		}

		public static void RestoreFields(XmlNode parent_xn, object obj)
		{
            Type ty = obj.GetType();
            var fi = ty.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < fi.Length;i++)
            {
                FieldInfo f = fi[i];
                if (!typeof(IPXml).IsAssignableFrom(f.FieldType))
                    continue;
                IPXml xml_elem = (IPXml)f.GetValue(obj);
                // Each field finds its own element by Name, so elements for fields the object
                // lacks are ignored.
                xml_elem.Restore(parent_xn);
            }
        }

        public static void SaveToFile(string FileName, object obj)
        {
            XmlDocument doc = new XmlDocument();
            // The declaration is written with standalone set to yes; the single root element is
            // named "xml".
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, "yes");
            doc.AppendChild(xmldecl);

            XmlNode parent_xn = doc.CreateElement("xml");
            doc.AppendChild(parent_xn);
 
            Save(parent_xn, obj);

            doc.Save(FileName);
        }



        public static void Load(string FileName,object obj)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(FileName);

            // The document element must be named "xml", as SaveToFile writes it.
            XmlNode parent_xn = doc.SelectSingleNode("xml");
            RestoreFields(parent_xn,obj);

        }

	}


}
