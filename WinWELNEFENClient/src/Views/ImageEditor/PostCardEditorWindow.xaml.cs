using System;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels.ImageEditor;

namespace WinWELNEFENClient.Views.ImageEditor
{
    /// <summary>
    /// Postcard editor (DataContext PostCardViewModel): pick a template, then write the caption on
    /// it; the caption editor's Back returns to the templates, its OK and Cancel end in the view
    /// model's Attached.
    /// </summary>
    public partial class PostCardEditorWindow : Window
    {
        public PostCardEditorWindow()
        {
            InitializeComponent();
            captionEditor.NavigateToPostCards += captionEditor_NavigateToPostCards;
        }

        private void lstTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PostCardViewModel viewModel = DataContext as PostCardViewModel;
            if (viewModel == null || lstTemplates.SelectedItem == null)
            {
                return;
            }
            // The template sets the caption's background, colour and font before the editor binds.
            viewModel.SelectedTemplate = (PostCardTemplateViewModel)lstTemplates.SelectedItem;
            captionEditor.DataContext = null;
            captionEditor.DataContext = viewModel.CaptionVM;
            lstTemplates.Visibility = Visibility.Collapsed;
            captionEditor.Visibility = Visibility.Visible;
        }

        private void captionEditor_NavigateToPostCards(object sender, EventArgs e)
        {
            captionEditor.Visibility = Visibility.Collapsed;
            lstTemplates.Visibility = Visibility.Visible;
            lstTemplates.SelectedItem = null;
        }
    }
}
