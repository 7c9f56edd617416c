/*
 * Defines the object tree of the layer theme export file, whose XML root is SC_LAY_THEME, and
 * reads such files back. The file carries global properties and a list of themes; each theme has
 * its own properties, layer state data, layer groups and xrefs, and the leaves are lists of
 * ScLTMExportProperty. XmlSerializer maps every class through the element and attribute names
 * given on its members. Open deserializes a file into this tree, and GetNames opens a file only to
 * list its theme names. Every constructor creates empty child containers, so items can be added
 * without null checks.
 */
using System;

using System.Collections.Generic;

using System.Linq;


using System.Xml.Serialization;

using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.ScLTM.XML
{
		#region ScLTMExportFile

			/// <summary>
			/// Sets the root element name; the class name itself does not appear in the XML.
			/// </summary>
			[XmlRoot ("SC_LAY_THEME")]
    		[Serializable()]
    		public class ScLTMExportFile
    		{
				#region Constructors
        			/// <summary>
        			/// The parameterless constructor is what XmlSerializer calls, so Version,
        			/// Created and Source stay null until the attributes are read from the file.
        			/// </summary>
        			public ScLTMExportFile()
					{
                        Properties = new ScDbLTMProperties();
						LayerThemes = new ScDbLayerThemes();
					}

					/// <summary>
					/// Used for a new export: it stamps version "3.0", the local time and the
					/// source drawing.
					/// </summary>
					public ScLTMExportFile(string strDWG)
					{
						Version = "3.0";
            			// The quoted separators are literal characters, so the stamp reads like
            			// "yyyy-MM-dd HH:mm:ss" whatever the current culture's time separator.
            			Created = DateTime.Now.ToString("yyyy'-'MM'-'dd HH':'mm':'ss");
            			Source = strDWG;

                        Properties = new ScDbLTMProperties();
						LayerThemes = new ScDbLayerThemes();
					}
				#endregion
				#region Properties
					[XmlAttribute ("version")]
        				public string Version { get; set; }

        			[XmlAttribute ("created")]
        				public string Created { get; set; }

        			[XmlAttribute ("source")]
        				public string Source { get; set; }

        			/// <summary>
        			/// Element names here are fixed by the attributes and can differ from the class
        			/// names, as with ThemeProperties on the theme.
        			/// </summary>
        			[XmlElement ("ScDbLTMProperties")]
        				public ScDbLTMProperties Properties { get; set; }

        			[XmlElement ("ScDbLayerThemes")]
        				public ScDbLayerThemes LayerThemes { get; set; }

				#endregion
           		
					#region Functions
					/// <summary>
					/// Returns null when the file does not exist or when anything inside the try
					/// throws; the exception is caught and only its message is kept in a local.
					/// </summary>
					public static ScLTMExportFile Open(string strFile)
					{

						if (System.IO.File.Exists(strFile))
						{
							// FileShare.Read lets other readers open the file while it is being
							// read.
							System.IO.FileStream oFS = new System.IO.FileStream(strFile,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read);
							XmlSerializer serializer;
							ScLTMExportFile oDoc = null;
				
							try
							{
                                serializer = new XmlSerializer(typeof(ScLTMExportFile));
								System.Xml.XmlReaderSettings oSettings = new System.Xml.XmlReaderSettings();
								// DTDs are ignored and no resolver is set, so DTD references and
								// external entities in the file are not fetched.
								oSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
								oSettings.XmlResolver = null;
								oDoc = (ScLTMExportFile)serializer.Deserialize(System.Xml.XmlReader.Create(oFS, oSettings));
							}
							catch(Exception ex)
							{
								string strMsg = ex.Message;
							}
							// Reached on both the success and the caught-exception path, so the
							// stream is closed either way.
							serializer = null;
							oFS.Close();
							oFS.Dispose();
				
							return oDoc;
				
						}
						else
						{
							return null;
						}
						

        				
					}

					/// <summary>
					/// Returns null when Open returns null; otherwise one name per theme in file
					/// order, duplicates included.
					/// </summary>
					public static List<string> GetNames(string strFile)
					{
						ScLTMExportFile oDoc = ScLTMExportFile.Open(strFile);
						if (oDoc != null)
							return oDoc.LayerThemes.Items.Select(oTheme => oTheme.Name).ToList();
						else
							return null;
					}
					#endregion
			}
		#endregion

		#region ScDbLTMProperties
    		[Serializable()]
    		public class ScDbLTMProperties
    		{
    			#region Fields
        			/// <summary>
        			/// Holds the file-wide properties serialized as repeated property elements.
        			/// </summary>
        			private ScLTMExportProperties _Items = null;

				#endregion
				#region Properties
        			[XmlElement ("property")]
        				public ScLTMExportProperties Items
            			 { 
                			get
                			{
                    			return _Items;
                			}
                			set
                			{
                    			_Items = value;
                			} 
            			 }


				#endregion
				#region Constructors
        			public ScDbLTMProperties()
        			{
            			_Items = new ScLTMExportProperties();
        			}
				#endregion
    		}
		#endregion


		#region ScDbLayerThemes
    		[Serializable()]
    		public class ScDbLayerThemes
    		
    		{
    			#region Fields
        			/// <summary>
        			/// The themes in file order, each serialized as an ScDbLayerTheme element
        			/// directly under ScDbLayerThemes.
        			/// </summary>
        			private List<ScDbLayerTheme> _Items = null;

				#endregion
				#region Properties
					[XmlElement ("ScDbLayerTheme")]
        				public List<ScDbLayerTheme> Items
            			 { 
                			get
                			{
                    			return _Items;
                			}
                			set
                			{
                    			_Items = value;
                			} 
            			}
            	#endregion
   				#region Constructors
        			public ScDbLayerThemes()
					{
            			_Items = new List<ScDbLayerTheme>();
        			}
				#endregion

				#region Methods

					/// <summary>
					/// Appends without checking for an existing name, so the list can hold two
					/// themes whose names differ only in case.
					/// </summary>
					public ScDbLayerTheme Add(string strName)
					{
						ScDbLayerTheme oTheme = new ScDbLayerTheme(strName);
						Items.Add(oTheme);

						return oTheme;
					}

				/// <summary>
				/// Both sides are upper-cased, so "Roads" matches a theme named "ROADS".
				/// </summary>
				public bool Contains(string strThemeName)
                {
                    string strNameToTest = strThemeName;
                    strNameToTest = strNameToTest.ToUpper();
                    return _Items.Any(oTheme => oTheme.Name.ToUpper() == strNameToTest);
                }

                /// <summary>
                /// Returns null when no theme matches; otherwise the first match in list order,
                /// found by a second scan after Contains.
                /// </summary>
                public ScDbLayerTheme this[string strThemeName]
                {
                    get
                    {
                        if (Contains(strThemeName))
                        {
                            string strNameToTest = strThemeName;
                            strNameToTest = strNameToTest.ToUpper();
                            return _Items.Where(oTheme => oTheme.Name.ToUpper() == strNameToTest).FirstOrDefault();
                        }
                        else
                            return null;
                    }
                }

				#endregion
    		}
		#endregion

		#region ScDbThemeProperties
    		[Serializable()]
    		public class ScDbThemeProperties
    		
    		{
    			#region Fields
        			private ScLTMExportProperties _Items = null;

				#endregion
				#region Properties
        			[XmlElement ("property")]
        				public ScLTMExportProperties Items
            			 { 
                			get
                			{
                    			return _Items;
                			}
                			set
                			{
                    			_Items = value;
                			} 
            			}
            

				#endregion
				#region Constructors
        			public ScDbThemeProperties()
        			{
            			_Items = new ScLTMExportProperties();
        			}
				#endregion
    		}
		#endregion

		#region ScDbLayerState
    		[Serializable()]
    		public class ScDbLayerState
    		{
    			#region Fields
        			private ScLTMExportProperties _Items = null;

				#endregion
				#region Properties
        			[XmlElement ("property")]
        				public ScLTMExportProperties Items
            			 { 
                			get
                			{
                    			return _Items;
                			}
                			set
                			{
                    			_Items = value;
                			} 
            			 }
				#endregion
				#region Constructors
        			public ScDbLayerState()
        			{
            			_Items = new ScLTMExportProperties();
        			}
				#endregion
    		}
		#endregion

		#region ScDbLayerTheme
    		[Serializable()]
    		public class ScDbLayerTheme
    		{
				#region Properties
        			[XmlAttribute ("name")]
        				public string Name { get; set; }

        			/// <summary>
        			/// True when the theme lists at least one xref; it reads Xrefs.Items directly.
        			/// </summary>
        			public bool HasXrefs
        			{
        				get
        				{
        				return Xrefs.Items.Count > 0;
        				}
        			}

					[XmlElement ("ThemeProperties")]
        				public ScDbThemeProperties Properties { get; set; }

        			[XmlElement ("ScDbLayerState")]
        				public ScDbLayerState LayerStateData { get; set; }

        			[XmlElement ("ScDbLayerGroups")]
        				public ScDbLayerGroups Groups { get; set; }

        			[XmlElement ("ScDbThemeXrefs")]
        				public ScDbThemeXrefs Xrefs { get; set; }

				#endregion
				
				#region Constructors
        			/// <summary>
        			/// Used by XmlSerializer; Name stays null until the name attribute is read.
        			/// </summary>
        			public ScDbLayerTheme()
					{
                        Properties = new ScDbThemeProperties();
						LayerStateData = new ScDbLayerState();
            			Groups = new ScDbLayerGroups();
            			Xrefs = new ScDbThemeXrefs();
					}

					public ScDbLayerTheme(string strName)
					{
            			Name = strName;

                        Properties = new ScDbThemeProperties();
						LayerStateData = new ScDbLayerState();
            			Groups = new ScDbLayerGroups();
            			Xrefs = new ScDbThemeXrefs();
					}
				#endregion
    		}
		#endregion

		#region ScDbLayerGroups
    		[Serializable()]
    		public class ScDbLayerGroups
    		{
    			#region Fields
        			/// <summary>
        			/// The groups of one theme in file order, each serialized as ScDbLayerGroup.
        			/// </summary>
        			private List<ScDbLayerGroup> _Items = null;

				#endregion
				#region Properties
					[XmlElement ("ScDbLayerGroup")]
        				public List<ScDbLayerGroup> Items
            			 { 
                			get
                			{
                    			return _Items;
                			}
                			set
                			{
                    			_Items = value;
                			} 
            			}
            	#endregion
            #region Constructors
        			public ScDbLayerGroups()
					{
            			_Items = new List<ScDbLayerGroup>();
        			}
			#endregion
			#region Methods
					/// <summary>
					/// Appends a new empty group and returns it so the caller can fill its
					/// properties.
					/// </summary>
					public ScDbLayerGroup Add(string strName)
					{
						ScDbLayerGroup oGroup = new ScDbLayerGroup(strName);
						Items.Add(oGroup);

						return oGroup;
					}
				#endregion
    		}
		#endregion

		#region ScDbThemeXrefs
    		[Serializable()]
    		public class ScDbThemeXrefs
    		{
    			#region Fields
        			/// <summary>
        			/// The xrefs of one theme, each serialized as ScDbThemeXref; HasXrefs counts
        			/// this list.
        			/// </summary>
        			private List<ScDbThemeXref> _Items = null;

				#endregion
				#region Properties
					[XmlElement ("ScDbThemeXref")]
        				public List<ScDbThemeXref> Items
            			 { 
                			get
                			{
                    			return _Items;
                			}
                			set
                			{
                    			_Items = value;
                			} 
            			}
				#endregion
				#region Constructors

        			public ScDbThemeXrefs()
					{
            			_Items = new List<ScDbThemeXref>();
        			}
					#endregion


					#region Methods
					/// <summary>
					/// Appends a new xref with an empty property list and returns it for the caller
					/// to fill.
					/// </summary>
					public ScDbThemeXref Add(string strName)
					{
						ScDbThemeXref oRef = new ScDbThemeXref(strName);
						Items.Add(oRef);

						return oRef;
					}
					#endregion
    		}
		#endregion

		#region ScDbThemeXref
    		[Serializable()]
    		public class ScDbThemeXref
    		{
    			#region Fields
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
                    			_Items = value;
                			} 
            			}
            		#endregion
				#region Constructors
        			/// <summary>
        			/// Used by XmlSerializer; Name stays null until the name attribute is read.
        			/// </summary>
        			public ScDbThemeXref()
        			{
            			_Items = new ScLTMExportProperties();
        			}
					public ScDbThemeXref(string strName)
					{
            			Name = strName;
            			_Items = new ScLTMExportProperties();
					}
				#endregion
    		}
		#endregion

}
