/*
 * Overlays a ResizeRotateChrome on a ContentControl: the chrome takes the adorned item as its
 * DataContext, is the one visual child held in the VisualCollection, and is arranged to fill the
 * adorner's whole bounds on each layout pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System;

namespace WinWELNEFENClient.Views.ImageEditor
{

    public class ResizeRotateAdorner : Adorner
    {

        public ResizeRotateAdorner(ContentControl designerItem)
            : base(designerItem)
        {
            try
            {
                SnapsToDevicePixels = true;

                chrome = new ResizeRotateChrome();
                chrome.DataContext = designerItem;

                visuals = new VisualCollection(this);
                visuals.Add(chrome);
            }
            catch (Exception exception)
            {
                
            }


        }

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            chrome.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;

        }

        protected override Visual GetVisualChild(int index)
        {
            try
            {
                // An out-of-range index yields null instead of throwing.
                return visuals[index];
            }
            catch (Exception exception)
            {
                return null;
            }

        }

      
        VisualCollection visuals;

        ResizeRotateChrome chrome;

    }

}
