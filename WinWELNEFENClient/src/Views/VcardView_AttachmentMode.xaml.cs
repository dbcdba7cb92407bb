/*
 * Wraps an AttachmentViewModel context in a new vCardViewModel for LayoutRoot, so the control's
 * own DataContext stays unchanged, and logs any failure instead of throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
	public partial class VcardView_AttachmentMode : UserControl
	{
		public VcardView_AttachmentMode()
		{
			this.InitializeComponent();
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// A null context or any other type gives null here, so LayoutRoot keeps its
				// previous context.
				AttachmentViewModel attViwModel = this.DataContext as AttachmentViewModel;
				if (attViwModel != null)
				{
					vCardViewModel vcvm = new vCardViewModel(attViwModel);
					LayoutRoot.DataContext = vcvm;
				}
			}
			catch (Exception ex)
			{
				Logger.Log(new LogEntry((ex.Message + "StackTrace :  " + ex.StackTrace)));
			}
		}  
	}
}
