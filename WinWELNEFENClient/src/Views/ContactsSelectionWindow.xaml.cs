using System.ComponentModel;
using System.Windows;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// The contact picker dialog: it hosts ContactsSelectionView and closes when its view model's
    /// Command turns to Select (dialog result true) or Cancel (false).
    /// </summary>
    public partial class ContactsSelectionWindow : Window
    {
        public ContactsSelectionWindow()
        {
            InitializeComponent();
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ContactsSelectionViewModel vm = e.OldValue as ContactsSelectionViewModel;
            if (vm != null)
                vm.PropertyChanged -= ViewModel_PropertyChanged;
            vm = e.NewValue as ContactsSelectionViewModel;
            if (vm != null)
                vm.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Command")
                DialogResult = ((ContactsSelectionViewModel)sender).Command == ContactsSelectionViewModelCommands.Select;
        }
    }
}
