/*
 * Holds one named layer group read from or written to the export XML, with its list of typed
 * properties, and writes those properties into the drawing. SetProperties converts each property
 * with AddToResultBuffer and stores the resulting buffer as the Data of the Xrecord that the group
 * collection maps the name to. Nothing is written when the list is empty or the collection does
 * not contain the name.
 */
using System;




using System.Xml.Serialization;

using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.ScLTM.XML
{
    [Serializable()]
    public class ScDbLayerGroup
    {
        #region Fields
            /// <summary>
            /// Both constructors fill this with an empty list, so Items is non-null unless a caller
            /// assigns null.
            /// </summary>
            private ScLTMExportProperties _Items = null;

        #endregion
        #region Properties
            [XmlAttribute ("name")]
                public string Name { get; set; }

			[XmlElement ("property")]
                public ScLTMExportProperties Items
                {
                    get
                    {
                        return _Items;
                    }
                    set
                    {
                        _Items=value;
                    }

                }
        #endregion
        #region Constructors
            public ScDbLayerGroup()
            {
                _Items = new ScLTMExportProperties();
            }
            public ScDbLayerGroup(string strName)
            {
                Name  = strName;
                _Items = new ScLTMExportProperties();;
            }

        #endregion
        #region Methods

            /// <summary>
            /// Needs an open transaction, because the Xrecord is opened for write inside it.
            /// </summary>
            public void SetProperties(Transaction _tr,LayerGroupCollection lstGroups)
            {
                if (Items.Count > 0)
                {
                    string strName = Name;

                    if (lstGroups.ContainsGroup(strName))
                    {
                        ResultBuffer rbRet = new ResultBuffer();
                        
                            // Properties for which AddToResultBuffer returns false add nothing, so
                            // the buffer holds only the entries it could convert; lstGroups is
                            // passed so group code 330 values can resolve to group ids.
                            Items.ForEach(oProp => oProp.AddToResultBuffer(rbRet,lstGroups));

                        Xrecord oRec = _tr.GetObject(lstGroups[strName], OpenMode.ForWrite) as Xrecord;
						// Assigning Data replaces everything the Xrecord held before with the new
						// buffer.
						oRec.Data =rbRet;
						oRec.Dispose();
						rbRet.Dispose();
                    }
                }
            }
        #endregion

    }
}
