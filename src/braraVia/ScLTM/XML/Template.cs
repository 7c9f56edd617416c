/*
 * Moves a layer theme between the drawing database and the ScLTMExportFile XML format. Export
 * reads one theme dictionary into a new ScLTMExportFile and writes it with XmlSerializer. It takes
 * the theme's "Properties" Xrecord and the Xrecords in its "Groups" dictionary, sorting the latter
 * into xref groups and layer groups. Import reads a file, picks one theme and builds a new theme
 * dictionary under the manager's themes dictionary, with a matching layer state, group Xrecords,
 * standard layers and properties. Each method works in one transaction and commits it at the end.
 */
using braraVia.AutoCAD;
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using System.IO;
using System.Collections.Generic;
namespace braraVia.ScLTM.XML
{
    public static class Template
    {
        public static bool Export(ObjectId nSourceTheme, string strFileName)
        {
            bool res = false;

            // The theme is read from the database that owns the given id, which need not be the
            // current drawing.
            Database db = nSourceTheme.Database;
            Autodesk.AutoCAD.ApplicationServices.Document doc = Docs.Get(db);
            using (Transaction _tr = Docs.NewTransactionIn(db))
            {

                ScLTMExportFile loXml = new ScLTMExportFile(Docs.FullName(doc));           // Datendatei

                DBDictionary oTheme = _tr.GetObject(nSourceTheme, OpenMode.ForRead) as DBDictionary;
                ScDbLayerTheme oNTheme = loXml.LayerThemes.Add(ExtDic.GetName(oTheme));

                Xrecord oProperties = ExtDic.GetXrecord(_tr, oTheme, "Properties");
                if (oProperties != null) oNTheme.Properties.Items.AddRange(ScLTMExportProperties.FromData(oProperties, false, _tr));

                DBDictionary oGroups = ExtDic.GetDictionary(_tr, oTheme, "Groups");
                if (oGroups != null)
                {
                    ScDbThemeXrefs lstXrefs = oNTheme.Xrefs;
                    ScDbLayerGroups lstNGroups = oNTheme.Groups;

                    DbDictionaryEnumerator enumGrps = oGroups.GetEnumerator();
                    while (enumGrps.MoveNext())
                    {
                        DBDictionaryEntry oKvp = enumGrps.Current;

                        // XrefLayerGroup.GetName yields a name for xref groups, which go to the
                        // theme's Xrefs list. On null, the entry is exported as an ordinary layer
                        // group under the name ExtDic.GetName reads from its Xrecord.
                        string strName = XrefLayerGroup.GetName(oKvp.Value, _tr);
                        if (strName != null)
                        {
                            ScDbThemeXref oNXref = lstXrefs.Add(strName);

                            Xrecord oXGroup = _tr.GetObject(oKvp.Value, OpenMode.ForRead) as Xrecord;
                            oNXref.Items.AddRange(ScLTMExportProperties.FromData(oXGroup, true, _tr));
                            oXGroup.Dispose();
                        }
                        else
                        {
                            Xrecord oGroup = _tr.GetObject(oKvp.Value, OpenMode.ForRead) as Xrecord;
                            strName = ExtDic.GetName(oGroup);

                            ScDbLayerGroup oNGroup = lstNGroups.Add(strName);
                            oNGroup.Items.AddRange(ScLTMExportProperties.FromData(oGroup, true, _tr));
                            oGroup.Dispose();
                        }

                    }
                }

                // FileMode.Create replaces an existing file at the path. Any exception while
                // writing is caught and leaves res false, so the caller learns only that the
                // export failed, not why.
                try
                {
                    // Create the FileHandler
                    using (FileStream tWriter = new FileStream(strFileName, System.IO.FileMode.Create, FileAccess.Write, FileShare.Write))
                    using (TextWriter writer = new StreamWriter(tWriter))
                    {
                        // Creates a serializer
                        XmlSerializer oSerializer = new XmlSerializer(typeof(ScLTMExportFile));

                        // Serialize the list
                        oSerializer.Serialize(writer, loXml);

                        // Release object
                        writer.Close();
                        writer.Dispose();

                        tWriter.Close();
                        tWriter.Dispose();
                    }

                    // Success means only that the file exists after writing.
                    res = File.Exists(strFileName);
                }
                catch (System.Exception exMsg)
                {
                    string strDisplay = exMsg.Message;
                }

                // The transaction is committed even though Export only reads from the database.
                _tr.Commit();
                _tr.Dispose();

            }
            return res;
        }

        /// <summary>
        /// strSourceName is used only when the file holds more than one theme and contains that
        /// name; otherwise the first theme is imported.
        /// </summary>
        public static ObjectId Import(string strFileName, string strNewName, string strSourceName = null)
        {
            ObjectId res = ObjectId.Null;

            ScLTMExportFile loTheme;
            // If the file is missing, cannot be opened or holds no themes, nothing is written and
            // ObjectId.Null is returned.
            if (File.Exists(strFileName) && (loTheme = ScLTMExportFile.Open(strFileName)) != null && loTheme.LayerThemes.Items.Count > 0)
            {
                ScDbLayerTheme roSource;
                if (loTheme.LayerThemes.Items.Count > 1 && strSourceName != null && loTheme.LayerThemes.Contains(strSourceName)) roSource = loTheme.LayerThemes[strSourceName];
                else roSource = loTheme.LayerThemes.Items[0];

                Database db = Docs.CurrentDb;
                // Writes always go to the current drawing, whichever drawing the template was
                // exported from.
                using (Transaction _tr = Docs.NewTransaction)
                {

                    LayerThemesManager tmThemes = LayerThemesManager.Get(db, _tr);

                    DBDictionary oThemes = _tr.GetObject(tmThemes.Themes, OpenMode.ForWrite) as DBDictionary;
                    // An existing theme with the same name is left untouched, and the result stays
                    // ObjectId.Null.
                    if (!oThemes.Contains(strNewName))
                    {

                        DBDictionary oTheme = ExtDic.GetOrCreateDictionary(_tr, oThemes, strNewName);
                        if (oTheme != null)
                        {
                            // The id is set once the dictionary exists, before its contents are
                            // filled in below.
                            res = oTheme.ObjectId;

                            Xrecord oProperties = ExtDic.GetOrCreateXrecord(_tr, oTheme, "Properties");
                            DBDictionary oNGroups = ExtDic.GetOrCreateDictionary(_tr, oTheme, "Groups");

                            // Erstellen passender LayerState
                            ObjectId nState = LayerState.Create(strNewName, db, _tr);

                            // Groups are built in two passes. First every group Xrecord is created
                            // and registered in lstGroups, then properties are set, so a group can
                            // refer to any other group by name whatever its position in the file.
                            LayerGroupCollection lstGroups = new LayerGroupCollection();
                            roSource.Groups.Items.ForEach((oImportGroup) =>
                            {
                                lstGroups.Add(oImportGroup.Name, oNGroups, _tr);
                            });
                            roSource.Groups.Items.ForEach((oImportGroup) =>
                            {
                                oImportGroup.SetProperties(_tr, lstGroups);
                            });

                            // If the template has the standard group, every layer from
                            // Layer.ListOf is appended to that group's existing data as a group
                            // code 330 soft pointer.
                            ObjectId nStdGroup = lstGroups.StandardGroup;
                            if (nStdGroup != ObjectId.Null)
                            {
                                Xrecord oStandardLayers = _tr.GetObject(nStdGroup, OpenMode.ForWrite) as Xrecord;
                                ResultBuffer lstStandardLayers = oStandardLayers.Data;
                                if (lstStandardLayers == null) lstStandardLayers = new ResultBuffer();
                                foreach (ObjectId nId in braraVia.AutoCAD.Layer.ListOf(db, _tr))
                                    lstStandardLayers.Add(new TypedValue(330, nId));
                                oStandardLayers.Data = lstStandardLayers;
                                oStandardLayers.Dispose();
                                lstStandardLayers.Dispose();
                            }

                            // Properties are converted using the new layer state and the group
                            // ids. When the value under group code 72 is "1", the theme's xref
                            // groups are appended as 330 entries.
                            ResultBuffer lstProperties = roSource.Properties.Items.ToResultBuffer(nState, lstGroups);
                            if (roSource.Properties.Items.GetFirstOfGC(72).Value == "1")
                            {
                                //Xrefs generieren
                                foreach (ObjectId nXref in XrefLayerGroup.List(oTheme.ObjectId, _tr))
                                    lstProperties.Add(new TypedValue(330, nXref));
                            }
                            oProperties.Data = lstProperties;
                            lstProperties.Dispose();

                            oProperties.Dispose();
                            oNGroups.Dispose();
                            oTheme.Dispose();
                        }
                    }

                    oThemes.Dispose();

                    _tr.Commit();
                    _tr.Dispose();

                }

                loTheme = null;
            }

            return res;
        }

    }
}
