/*
 * Maps layer group names to the ObjectIds of their Xrecords without regard to case: the Add
 * methods store names in upper case and each lookup upper-cases the name it is given. Unknown
 * names yield ObjectId.Null instead of throwing. Template.Import fills one collection for all
 * groups of an imported theme, then reads StandardGroup from it.
 */
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.AutoCAD;
using System.Collections;

namespace braraVia.ScLTM
{
    public class LayerGroupCollection : Hashtable
    {
        public ObjectId StandardGroup
        {
            get
            {
                string strName = LayerThemesManager.StandardLayerGroupName;
                if (ContainsGroup(strName)) return this[strName];
                else return ObjectId.Null;
            }
        }

        public ObjectId this[string strGroupName]
        {
            get
            {
                if (base.ContainsKey(strGroupName.ToUpper()))
                    return (ObjectId)base[strGroupName.ToUpper()];
                else return ObjectId.Null;
            }
        }

        /// <summary>
        /// Hides Hashtable.Add, silently ignoring non-string names, non-ObjectId values and null
        /// ids.
        /// </summary>
        private new void Add(object strName, object nGroupId)
        {
            if (strName is string && nGroupId is ObjectId && (ObjectId)nGroupId != ObjectId.Null)
                base.Add(strName.ToString().ToUpper(), nGroupId);
        }

        /// <summary>
        /// A duplicate name throws from Hashtable, even when it differs only in case.
        /// </summary>
        public void Add(string strName, ObjectId nGroupId)
        {
            if (nGroupId != ObjectId.Null)
                base.Add(strName.ToUpper(), nGroupId);
        }
        /// <summary>
        /// Fetches or creates the group's Xrecord in oGroups within the caller's transaction, keeps
        /// its id and disposes the wrapper.
        /// </summary>
        public void Add(string strName, DBDictionary oGroups, Transaction _tr)
        {
            Xrecord roGroup = ExtDic.GetOrCreateXrecord(_tr, oGroups, strName);
            if (roGroup != null)
            {
                base.Add(strName.ToUpper(), roGroup.ObjectId);
                roGroup.Dispose();
            }
        }
        public bool ContainsGroup(string strGroupName)
        {
            return base.ContainsKey(strGroupName.ToUpper());
        }
    }

}
