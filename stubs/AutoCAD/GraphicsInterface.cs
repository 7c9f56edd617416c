// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.GraphicsInterface): not AutoCAD, only what StadtCAD calls.
// Transient graphics are not drawn here; the manager keeps the list of what is shown.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable : RXObject
    {
        public virtual bool IsPersistent => false;
    }

    public enum TransientDrawingMode { Main = 0, Sprite = 1, DirectShortTerm = 2, Highlight = 3, DirectTopmost = 4, Contrast = 5, AllDrawingModes = 6 }

    public class TransientManager : RXObject
    {
        class Item { public Drawable Drawable; public TransientDrawingMode Mode; public int SubMode; public int[] Viewports; }
        readonly List<Item> _items = new List<Item>();
        public static TransientManager CurrentTransientManager { get; } = new TransientManager();
        TransientManager() { }

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (drawable == null || _items.Any(i => i.Drawable == drawable)) return false;
            _items.Add(new Item { Drawable = drawable, Mode = mode, SubMode = subDrawingMode, Viewports = viewportNumbers?.ToArray() ?? new int[0] });
            return true;
        }
        /// <summary>
        /// UpdateTransient ignores its arguments and does nothing in this stub, unlike AutoCAD,
        /// which redraws the transient after its geometry has changed.
        /// </summary>
        public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers) { }
        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) { return _items.RemoveAll(i => i.Drawable == drawable) > 0; }
        public bool EraseTransients(TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            return _items.RemoveAll(i => mode == TransientDrawingMode.AllDrawingModes || i.Mode == mode && i.SubMode == subDrawingMode) > 0;
        }
    }
}
