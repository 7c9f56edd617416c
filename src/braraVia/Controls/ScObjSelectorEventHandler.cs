using System;
using System.Windows.Forms;
using braraVia.Common;
using braraVia.StadtCAD;
using Convert = braraVia.Common.Convert; // !!! ohne diese Zeile wird die Methode ToString nicht gefunden

namespace braraVia.Controls
{
	#region ScObjSelectorEventHandler
    /// <summary>
    /// Die Klasse <see cref="ScObjSelector"/> liefert einen Event an die aufrufende Anwendung 
    /// </summary>
	public delegate void ScObjSelectorEventHandler(object sender, ScObjSelectorEventArgs e);
    
    #endregion
}
