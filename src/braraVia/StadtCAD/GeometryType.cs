using System;
using braraVia.Common;
using braraVia.Forms;
using braraVia.StadtCAD;
using Convert = braraVia.Common.Convert; // !!! ohne diese Zeile wird die Methode ToString nicht gefunden

namespace braraVia.StadtCAD
{
	#region GeometryType
	/// <summary>
	/// Every named type is a single bit, so several types can be combined into one filter, as
	/// SelectObject's AllowedType does.
	/// </summary>
	[Flags]
	/// <summary>
	/// Typen von Sachdatenobjekten 
	/// </summary>
    public enum GeometryType
	{
		/// <summary>
		/// Undefinierter Type
		/// </summary>
        None = 0,
        /// <summary>
        /// Ordner oder noch nicht fertig editierter Typ
        /// </summary>
        UndefinedOrFolder = 1, //MELLERO_C_CODETYPE_FIGURE I 1
		/// <summary>
		/// Flächenobjekt
		/// </summary>
        Polygon = 2, //MELLERO_C_CODETYPE_AREA P 2
		/// <summary>
		/// Linienobjekt
		/// </summary>
        Polyline = 4,
		/// <summary>
		/// Blockobjekt
		/// </summary>
        Block = 8,
		/// <summary>
		/// Punktobjekt
		/// </summary>
        Point = 16,
		/// <summary>
		/// Andere Namen derselben Typen in anderen Teilen
		/// </summary>
        Undefined = None,
        /// <summary>
        /// Aliases share their target's value, so Area, Symbol and Polygon are all 2 and ToString
        /// may print any of these names.
        /// </summary>
        Area = Polygon,
        Symbol = Polygon,
        Line = Polyline,
        ErrorFixSymbol = Block,
        /// <summary>
        /// Any is 2|4|8|16 = 30. (t &amp; Any) != 0 is false for UndefinedOrFolder (1) and for
        /// None.
        /// </summary>
        Any = Polygon | Polyline | Block | Point,
	}
	#endregion

	#region ScDataState
	/// <summary>
	/// Gibt den Status von verknüpften Sachdaten an
	/// </summary>
    public enum ScDataState
	{
		/// <summary>
		/// Sachdaten sind korrekt
		/// </summary>
		CorrectData = 0x00,
		/// <summary>
		/// Andere Namen für korrekte Sachdaten in anderen Teilen
		/// </summary>
		OK = CorrectData,
		/// <summary>
		/// OK and None are 0, so a flag test such as HasFlag(None) always succeeds; test them with
		/// == instead.
		/// </summary>
		None = CorrectData,
		/// <summary>
		/// Kein Code ist zugeordnet
		/// </summary>
		NoScCode = 0x01,
		/// <summary>
		/// Der Code ist leer
		/// </summary>
		EmptyCodeString = 0x02,
		/// <summary>
		/// Kein Profil ist zugeordnet
		/// </summary>
		NoScProf = 0x04,
		/// <summary>
		/// Das zugeordnete Profil ist leer
		/// </summary>
		EmptyProfString = 0x08,
		/// <summary>
		/// Profil nicht gefunden
		/// </summary>
		ProfileNotFound = 0x010,
		/// <summary>
		/// Objekt nicht gefunden
		/// </summary>
		ObjectNotFound = 0x020,
		/// <summary>
		/// Andere Namen für die Fehler der Profilkennung in anderen Teilen:
		/// die Profilkennung ist ungültig (leer), das Profil ist nicht da
		/// </summary>
		InvalidHeader = EmptyProfString,
		/// <summary>
		/// These aliases reuse bits 0x08 and 0x10, so InvalidHeader cannot be told apart from
		/// EmptyProfString, nor HeaderNotFound from ProfileNotFound.
		/// </summary>
		HeaderNotFound = ProfileNotFound,
	}
	#endregion
}
