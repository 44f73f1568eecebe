/*
 * Converts single values to and from XML elements that carry a Type attribute with the full type
 * name and a val attribute with the text form. SaveObject picks the text form by that type name,
 * writing null as NullObject with val "NULL"; Restore picks the parser by the saved type name.
 * DateTime, Double and string arrays use forms that read back exactly, while the other types use
 * their default text. TryRestore wraps Restore so that any failure returns null or default(T).
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

namespace lantavel
{
	public class XMLBase
	{
		/// <summary>
		/// Only the space character is removed; tabs and other whitespace stay, and null or empty
		/// input is returned as is.
		/// </summary>
		public static string RemoveSpaces(string str)
		{
			if(String.IsNullOrEmpty(str))
				return str;
			str = str.Replace(" ","");
			return str;
		}


		public static XmlNode CreateNodeAndAppendToParent(XmlNode parent, string Name)
        {
            XmlNode xn = parent.OwnerDocument.CreateElement(Name);
            parent.AppendChild(xn);
            return xn;
		}

        /// <summary>
        /// The runtime type of obj chooses the format; null is saved as NullObject.
        /// </summary>
        public static XmlNode SaveObject(object obj, string Name, XmlNode xn)
        {
            if (obj != null)
                return SaveObject(obj, Name, xn, obj.GetType());
            else
                return SaveObject(new NullObject(), Name, xn, typeof(NullObject));
        
        }



        /// <summary>
        /// varType, not the runtime type, chooses the format, so callers must pass a type matching
        /// obj or the cast throws.
        /// </summary>
        public static XmlNode SaveObject(object obj, string Name, XmlNode xn, Type varType)
        {
            string val = null;
            XmlNode xn_new = xn.OwnerDocument.CreateElement(Name);

            Type t = varType;
            if (obj == null)
            {
                obj = new NullObject();
                t = typeof(NullObject);
            }

            // For example, typeof(int) gives "System.Int32"; a type not listed leaves val null.
            string typeName = t.ToString();
            switch(typeName)
            {
             case "System.DateTime":
                DateTime val_dt = (DateTime)obj;
                val = val_dt.ToString("o");
                break;

             case "System.TimeSpan":
                TimeSpan val_ts = (TimeSpan)obj;
                // Ticks keep full precision: 1.5 seconds is written as 15000000.
                val = val_ts.Ticks.ToString();
                break;
        
             case "System.Boolean":
                val = obj.ToString();
                break;
            
             case "System.String":
                val = (string)obj;
                break;

             case "System.String[]":
                string[] arW = (string[])obj;
                // Every item is followed by a comma, so {"a","b"} becomes "a,b,"; a comma or a
                // backslash inside an item is written after a backslash.
                val = "";
                foreach(var it in arW)
                    val += (it ?? "").Replace("\\", "\\\\").Replace(",", "\\,")+",";
                break;

             case "System.UInt16":
                val = obj.ToString();
                break;
            

	        case "System.Int16":
                val = obj.ToString();
                break;
                
	        case "System.Int32":
                val = obj.ToString();
                break;

	        case "System.UInt32":
                val = obj.ToString();
                break;
            
             case "System.Double":
                double val_dbl = (double)obj;
                // "R" with the invariant culture keeps every digit and reads back under any culture.
                val = val_dbl.ToString("R", CultureInfo.InvariantCulture);
            break;
            
            case "lantavel.NullObject":
                val = "NULL";
            	break;
            }
            // Type and val are both needed by Restore, which reads them without a null check.
            XmlAttribute at = xn.OwnerDocument.CreateAttribute("Type");
            at.Value = typeName;
            xn_new.Attributes.Append(at);
            xn.AppendChild(xn_new);


            at = xn.OwnerDocument.CreateAttribute("val");
            at.Value = val;
            xn_new.Attributes.Append(at);
            xn.AppendChild(xn_new);
            return xn_new;
        }

        /// <summary>
        /// Returns default(T) when the element is missing, saved as null, fails to parse, or holds
        /// a different type.
        /// </summary>
        public static T TryRestore<T>(XmlNode xn_parent, string Name)
        {
            object obj = TryRestore(xn_parent,Name);
		    if(obj is T)
                return (T)obj; 
            return default(T);
        }


        /// <summary>
        /// Any exception from Restore is swallowed and reported as null.
        /// </summary>
        public static object TryRestore(XmlNode xn_parent, string Name)
        {
            try
            {
                return Restore(xn_parent,Name);
            }
            catch {}
            return null;

        }


		/// <summary>
		/// Returns null when no child element is named Name; otherwise the saved Type decides how
		/// val is parsed.
		/// </summary>
		public static object Restore(XmlNode xn_parent, string Name)
		{
			XmlNode xn = xn_parent.SelectSingleNode(Name);
			if(xn == null)
			{
                return null; 
			}

			// A missing Type or val attribute throws here, which TryRestore turns into null.
			XmlAttribute xa = xn.Attributes["Type"];
			string Type  = xa.Value;
			
			string val = xn.Attributes["val"].Value;
			// Any element whose val is NULL restores as null whatever its Type, matching how
			// SaveObject writes a null object.
			if(val == "NULL")
			{
				return null; 
			}

			switch(Type)
            {
             case "System.TimeSpan":
                return new TimeSpan(long.Parse(val));

             case "System.DateTime":
                // The "o" format does not depend on the culture, so the current culture does not
                // change the result; RoundtripKind gives back the Kind that "o" saved.
                var culture = CultureInfo.CurrentCulture;
                return DateTime.ParseExact(val, "o", culture, DateTimeStyles.RoundtripKind);

             case "System.Boolean":
                return Boolean.Parse(val);
            
             case "System.String":
                return val;

             case "System.String[]":
                // Each unescaped comma ends an item, so empty items and escaped commas survive a
                // round trip.
                List<string> av = new List<string>();
                var item = new System.Text.StringBuilder();
                // For example, "a\,b,c," yields "a,b" and "c"; "," yields one empty item and "" an
                // empty array.
                for(int i = 0; i < val.Length; i++)
                {
                    // A backslash at the very end has nothing to escape and is kept as a literal
                    // character.
                    if(val[i] == '\\' && i + 1 < val.Length)
                        item.Append(val[++i]);
                    else if(val[i] == ',')
                    {
                        av.Add(item.ToString());
                        item.Length = 0;
                    }
                    else
                        item.Append(val[i]);
                }
                // An item is added here only when the text does not end with a comma, as
                // SaveObject always makes it do.
                if(item.Length > 0)
                    av.Add(item.ToString());
                return av.ToArray();

             case "System.UInt16":
                // The integer types parse with the current culture, matching the culture-default
                // ToString used when saving.
                return UInt16.Parse(val);
            

	        case "System.Int16":
                return Int16.Parse(val);

	        case "System.Int32":
                return Int32.Parse(val);

	        case "System.UInt32":
                return UInt32.Parse(val);

             // Parsing uses the invariant culture, the same culture used when saving.
             case "System.Double":
                return Double.Parse(val, CultureInfo.InvariantCulture);
                
            case "lantavel.NullObject":
                {
                    return null;
                }
            }

            // A Type not listed above restores as null.
            return null;
        }

    }

}
