using System;
using System.Windows.Forms;

namespace braraVia.Controls
{
    /// <summary>Auswahlliste, deren Einträge ihr Bild selbst zeichnen</summary>
    public class ImageComboBox : ComboBox
    {
        public ImageComboBox()
        {
            // Subclasses paint every item in OnDrawItem; each item is 18 px high.
            DrawMode = DrawMode.OwnerDrawFixed;
            ItemHeight = 18;
        }
    }
}
