/*
 * Represents one property entry of the export XML, with the group code in the "gc" attribute, a
 * type tag in "type" and the value as element text, and converts it into an AutoCAD TypedValue.
 */
using System;


using System.Xml.Serialization;

using Autodesk.AutoCAD.DatabaseServices;

using ApplicationServices=Autodesk.AutoCAD.ApplicationServices;

namespace braraVia.ScLTM.XML
{
		[Serializable()]

    public class  ScLTMExportProperty {

			#region Properties

				[XmlAttribute("gc")]
					public int GroupCode { get; set; }
                [XmlAttribute("type")]
					public string Type { get; set; }

				[XmlText()]
					public string Value { get; set; }

			#endregion

		#region Constructors
        /// <summary>
        /// Needed by XmlSerializer, which then sets the members from the attributes and text.
        /// </summary>
        public ScLTMExportProperty()
		{
		}

		public ScLTMExportProperty(int nGC,string strType,string strValue)
		{
			GroupCode = nGC;
			Type      =strType;
			Value     = strValue; 
		}
		#endregion
		#region Management Methods

        /// <summary>
        /// Checks run in order and the first match wins: type "char" is kept as a string under any
        /// code, code 440 becomes a 64-bit integer, "integer" an Int32, "double" a Double, and code
        /// 330 whose value names a known group becomes that group's ObjectId. Otherwise nothing is
        /// added and false is returned. Example: gc 62, type "integer", value "7" adds
        /// TypedValue(62, 7); a non-numeric value makes Convert throw.
        /// </summary>
        public bool AddToResultBuffer(ResultBuffer rbRet,LayerGroupCollection lstGroups)
        {
            bool bRet = true;
              if (Type == "char")
                  rbRet.Add(new TypedValue(GroupCode, Value));
              else if (GroupCode == 440)
                  rbRet.Add(new TypedValue(440, Convert.ToInt64(Value)));
              else if (Type == "integer")
                  rbRet.Add(new TypedValue(GroupCode, Convert.ToInt32(Value)));
              else if (Type == "double")
                rbRet.Add(new TypedValue(GroupCode, Convert.ToDouble(Value)));
              else if (GroupCode == 330 && lstGroups.ContainsGroup(Value))
                  rbRet.Add(new TypedValue(330, lstGroups[Value]));
              else
                  bRet = false;

              

            return bRet;
                    

        }


		#endregion
    }
}
