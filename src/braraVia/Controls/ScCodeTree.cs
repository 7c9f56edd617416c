/*
 * Shows the objects of an object profile as a tree keyed by their code. LoadObjectProfile queries
 * the profile's objects into _Objects and adds the root items. Each AddItem call moves one object
 * from _Objects into a node and then recurses into the objects listed under its code. Objects that
 * no parent chain reached are then added at top level. _Objects is refilled from a saved copy, so
 * the Objects property still lists everything. Find, Contains and SelectObject search these code
 * keys, and folder nodes switch between the closed and open icons as they expand and collapse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using braraVia.StadtCAD;
using braraVia.Properties;

namespace braraVia.Controls
{
	public class ScCodeTree : TreeView
	{
        #region Public Properties
        
            [Category("Daten")]
            [Description("Ruft das ausgewählte Objektprofil ab oder weist es zu")]
            public ObjectProfile Profile
            {
                get
                {
                    return _Profile;
                }
                set
                {
                    // Assignments made before the constructor has finished are ignored, so
                    // _Profile stays unset until the tree can load.
                    if(_IsInit) LoadObjectProfile(value);
                }
            }
            
            [Category("Daten")]
            [Description("Ruft die Liste der Objekte des ausgewählten Objektprofils ab")]
            public braraVia.StadtCAD.ScDbObjs Objects
            {
                get
                {
                    return _Objects;
                }
            }
            
		#endregion

        #region Private Properties 
        
            private braraVia.StadtCAD.ObjectProfile _Profile;            
            private braraVia.StadtCAD.ScDbObjs _Objects = new braraVia.StadtCAD.ScDbObjs();
            private bool _IsInit = false;

		#endregion

        public ScCodeTree()
        {
            // Image order matters: 0 and 1 are the closed and open folder, 2 to 4 are polygon,
            // line and point. The expand handlers and each object's Icon value index into this
            // list.
            this.ImageList = new ImageList();
            this.ImageList.Images.Add(Resources.icoFolderClosed);
            this.ImageList.Images.Add(Resources.icoFolderOpened);
            this.ImageList.Images.Add(Resources.icoPolygon);
            this.ImageList.Images.Add(Resources.icoLine);
            this.ImageList.Images.Add(Resources.icoPoint);
            this.FullRowSelect = true;
            this.ShowNodeToolTips = true;
            this.ShowPlusMinus = true;
            this.ShowRootLines = true;
            this.HideSelection = false;

            AfterCollapse += ScCodeTree_AfterCollapse;
            AfterExpand += ScCodeTree_AfterExpand;

            // Starts with a sample Kategorie node holding one Fläche entry, which
            // LoadObjectProfile clears.
            if(Nodes.Count == 0)
            {
                var nRoot = Nodes.Add("Kategorie", "Kategorie", 0, 0);
                nRoot.Nodes.Add("Fläche", "Fläche", 2, 2);
            }
            
            _IsInit = true;
        }

        private TreeNode AddItem(TreeNodeCollection oParentColl, braraVia.StadtCAD.ScDbObj oNewItem)
        {           
            // The code is both the node key used by Find and the start of the label; code 100 with
            // name Wald gives the text "100 - Wald".
            var oChildColl = oParentColl.Add(oNewItem.Code, oNewItem.Code + " - " + oNewItem.Name, oNewItem.Icon, oNewItem.Icon);
            
            oChildColl.Tag = oNewItem;
            // Taking the item out of _Objects marks it as placed, which is what lets the leftover
            // loop in LoadObjectProfile end.
            _Objects.Remove(oNewItem);
           
            this.AddItems(oChildColl.Nodes, _Objects.GetItems(oNewItem.Code));                
     
            return oChildColl;
        }
        
        private void AddItems(TreeNodeCollection oParentColl, IEnumerable<ScDbObj> lstNewItems)
        {
            foreach(braraVia.StadtCAD.ScDbObj oNewItem in lstNewItems) this.AddItem(oParentColl, oNewItem);
        }
        
        public bool Contains(string strCode)
        {
            if(strCode == null || strCode == "") return false;
            return Find(strCode) != null;
        }
        
        private TreeNode Find(string strCode)
        {
            // Searches every level by node key and returns the first match found, so with
            // duplicate codes only one node is ever reached.
            var arrNodes = Nodes.Find(strCode, true);
            if(arrNodes != null && arrNodes.Length > 0) return arrNodes[0]; else return null;
        }
        
        public void LoadObjectProfile(braraVia.StadtCAD.ObjectProfile oProf = null)
        {
            var objs = new braraVia.StadtCAD.ScDbObjs();            
            if(oProf == null) oProf = braraVia.StadtCAD.ObjectProfiles.ActiveProfile;
            _Profile = oProf;
            Nodes.Clear();

            if(oProf != null)
            {
                // Fills _Objects from the profile; objs keeps a copy because building the tree
                // removes entries from _Objects.
                ObjectManager.Query(_Objects, oProf);
                objs.AddRange(_Objects);
                                
                var lstRootObjs = _Objects.ItemsAtRoot;
                this.AddItems(Nodes, lstRootObjs);
            
                if(_Objects.Count > 0)
                {
                    // Objects whose parent was never placed stay in _Objects. Each is added at top
                    // level, taken from the end of the list, and AddItem removes it together with
                    // any children it pulls in.
                    while(_Objects.Count > 0)
                        this.AddItem(Nodes, _Objects[_Objects.Count - 1]);
                }

                _Objects.CopyFrom(objs);
            }
            else
                _Objects.Clear();
        }

        public bool SelectObject(string strCode)
        {            
            var foundNode = Find(strCode);

            if(foundNode != null)
            {
                // Also returns true for a node that is already selected, without assigning
                // SelectedNode again.
                if(!foundNode.Equals(SelectedNode))
                    SelectedNode = foundNode;

                return true;
            }
            else
                return false;
        }

        private void ScCodeTree_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Only folder nodes (image 0 or 1) change icon; object nodes keep theirs.
            if (e.Node.ImageIndex == 0)
            {
                e.Node.ImageIndex = 1;
                e.Node.SelectedImageIndex = 1;
            }
        }

        private void ScCodeTree_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            if (e.Node.ImageIndex == 1)
            {
                e.Node.ImageIndex = 0;
                e.Node.SelectedImageIndex = 0;
            }
        }
	}
}
