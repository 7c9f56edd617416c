/*
 * Saves the drawing's current layer settings as a named AutoCAD layer state and returns the
 * ObjectId of its entry in the layer state dictionary. Create builds the name from the theme,
 * saves through LayerStateManager with the mask from the Mask property, sets a description, then
 * looks the name up in the dictionary through the caller's transaction. GetMask supplies the set
 * of layer properties recorded, with Hidden optional.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.ScLTM
{
    public static class LayerState
    {
        /// <summary>
        /// Always includes Hidden, because it calls GetMask with true.
        /// </summary>
        public static LayerStateMasks Mask
        { get { return GetMask(true);  } }

        /// <summary>
        /// The caller must pass an open transaction on _db. A theme named "Roads" gives the layer
        /// state "SC_LTM_Roads".
        /// </summary>
        public static ObjectId Create(string strThemeName,Database _db,Transaction _tr)
        {
            ObjectId _idRet = ObjectId.Null;
            string strMyLayerStateName = "SC_LTM_" + strThemeName;

            // Open the Layer State manager
            LayerStateManager lsMan = new LayerStateManager(_db);

            // Get or create the Layer State dictionary
            ObjectId lsDictId = lsMan.LayerStatesDictionaryId(true);

            lsMan.SaveLayerState(
                strMyLayerStateName, // name
                Mask,                // mask
                ObjectId.Null        // viewport
            );
            lsMan.SetLayerStateDescription(strMyLayerStateName, "Layerstatus aus Layerthemen-Manager");

            // The layer state dictionary is a DBDictionary object - let's open it
            // to get the ObjectId of the layer state
            DBDictionary layerStateDict = _tr.GetObject(lsDictId, OpenMode.ForRead) as DBDictionary;
            // If the saved name is not found in the dictionary, the result stays ObjectId.Null.
            if (layerStateDict.Contains(strMyLayerStateName))
            {
                _idRet = layerStateDict[strMyLayerStateName];
            }
            layerStateDict.Dispose();
            lsMan.Dispose();
            return _idRet;

            
        }

        /// <summary>
        /// The same eleven flags are returned either way; Hidden is added only when isHidden is
        /// true.
        /// </summary>
        public static LayerStateMasks GetMask(bool isHidden=true)
        {
            LayerStateMasks lsmRet = LayerStateMasks.On | LayerStateMasks.Frozen | LayerStateMasks.Locked | LayerStateMasks.Plot
                | LayerStateMasks.NewViewport | LayerStateMasks.Color | LayerStateMasks.LineType | LayerStateMasks.LineWeight
                | LayerStateMasks.PlotStyle | LayerStateMasks.CurrentViewport | LayerStateMasks.Transparency;
            if (isHidden)
                return lsmRet | LayerStateMasks.Hidden;
            else
                return lsmRet ;
        }
    }
}
