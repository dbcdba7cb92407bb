using System.Collections.ObjectModel;
using System.Linq;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Every stored address (numbers and e-mails, with or without a contact), one AddressViewModel
    /// each, shared through WELNEFENMainViewModel.AddressesViewModel.
    /// </summary>
    public class AddressesViewModel : BaseViewModel
    {
        ObservableCollection<AddressViewModel> _addressViewModels = new ObservableCollection<AddressViewModel>();
        public ObservableCollection<AddressViewModel> AddressViewModels
        {
            get { return _addressViewModels; }
        }

        /// <summary>
        /// Adds the stored addresses not yet in the list; those already there keep their view model.
        /// </summary>
        public void LoadAddresses()
        {
            foreach (Address address in QueryManager.GetAllAddress().Where(a => !AddressViewModels.Any(avm => avm.Address.Id == a.Id)))
                AddressViewModels.Add(new AddressViewModel(address));
        }

        /// <summary>
        /// After a web address book sync: the addresses it stored come into the list.
        /// </summary>
        public void ReloadAddressBookAddresses()
        {
            LoadAddresses();
        }

        public void AddAddressViewModel(AddressViewModel addressViewModel)
        {
            if (!AddressViewModels.Contains(addressViewModel))
                AddressViewModels.Add(addressViewModel);
        }
    }
}
