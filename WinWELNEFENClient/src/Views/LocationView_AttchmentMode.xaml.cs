/*
 * Turns the attachment supplied as DataContext into a vCardViewModel and hands that to LayoutRoot,
 * so the inner layout binds to the vCard view while the control itself keeps the attachment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    public partial class LocationView_AttchmentMode : UserControl
    {
        public LocationView_AttchmentMode()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender,
           DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (DataContext == null)
                {
                    return;
                }

                // A DataContext of another type throws InvalidCastException here; it is logged
                // below and LayoutRoot keeps its previous DataContext, as it also does when
                // DataContext becomes null.
                AttachmentViewModel attachment = (AttachmentViewModel)DataContext;
                if (attachment != null)
                {
                    vCardViewModel vCardDetail = new vCardViewModel(attachment);
                    this.LayoutRoot.DataContext = vCardDetail;
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                
            }
        }
    }
}
