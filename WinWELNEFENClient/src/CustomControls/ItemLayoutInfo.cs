/*
 * Plain fields recording the first and last realized item indexes and the first realized item's
 * top and left offsets.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace WinWELNEFENClient.CustomControls
{
    public class ItemLayoutInfo
    {
        public int FirstRealizedItemIndex;
        public double FirstRealizedLineTop;
        public double FirstRealizedItemLeft;
        public int LastRealizedItemIndex;
    }
}
