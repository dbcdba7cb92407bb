/*
 * Keeps the state of a collage editor that has one to five picture slots: an ordered list of slot
 * view models, a template mode that follows the slot count, selector visibilities, background,
 * margin and commands for the view. Slots are added by OnAddFirstItem, which adds two at once with
 * the first holding an image, or by OnAddCollageItem, which adds one at a time. They are removed
 * when a slot raises RemoveItem, or all together through ClearAllCollageItems. Each add steps the
 * template mode up one tier and each removal steps it down, then ChangeTemplateSelectorVisibility
 * shows only the matching selector group. CollageItem1 to CollageItem5 are read straight from list
 * positions, so the list alone decides which slots exist. Done and Cancel end the session through
 * OperationDone.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using WinWELNEFENClient.Enums;
using WinWELNEFENCommon.Helpers;
using System.Collections.Generic;
using WinWELNEFENClient.ViewModels.ImageEditor;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Public setters below report changes through RaisePropertyChanged from the base class, so WPF
    /// bindings re-read the value.
    /// </summary>
    public class CollageViewModel : BaseViewModel
    {
        public CollageViewModel()
        {
            // Starts in the first two-picture template, which matches the two slots OnAddFirstItem
            // creates. The Two selector group is visible from the start because
            // _twoTemplateVisibility has no initializer and Visible is the zero value of
            // Visibility.
            _templateMode = CollageTemplateMode.TwoPicTemplate1;
        }

        /// <summary>
        /// Ordered slot list where index 0 is CollageItem1, index 1 is CollageItem2 and so on;
        /// removing an item shifts every later item down one position.
        /// </summary>
        private List<CollageItemViewModel> _addedCollageItems;

        public List<CollageItemViewModel> AddedCollageItems
        {
            // Created on first read, so callers never get null, even after the setter has been
            // given null.
            get
            {
                if (_addedCollageItems == null)
                {
                    _addedCollageItems = new List<CollageItemViewModel>();
                }
                return _addedCollageItems;
            }
            set
            {
                _addedCollageItems = value;
                RaisePropertyChanged(() => _addedCollageItems);
            }
        }

        /// <summary>
        /// Collage size set by the view; every set raises a notification, even when the value is
        /// unchanged.
        /// </summary>
        Size _size;
        public Size Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                RaisePropertyChanged(() => Size);
            }
        }

        /// <summary>
        /// Cache of the slot at index 0, overwritten on every read of CollageItem1.
        /// </summary>
        CollageItemViewModel _collageItem1;
        public CollageItemViewModel CollageItem1
        {
            // Recomputes the backing field from the list on each read, so a value assigned through
            // the setter is replaced at the next read; setting mostly serves to raise the
            // notification.
            get
            {
                if (AddedCollageItems.Count >= 1)
                {
                    _collageItem1 = AddedCollageItems[0];
                }
                else
                {
                    _collageItem1 = null;
                }
                return _collageItem1;
            }
            set
            {
                // Unlike the setters of CollageItem2 to CollageItem5, this one notifies even when
                // the value is unchanged.
                _collageItem1 = value;
                RaisePropertyChanged(() => CollageItem1);

            }
        }

        private CollageItemViewModel _collageItem2;
        public CollageItemViewModel CollageItem2
        {
            get
            {
                // Null until the list holds at least two items.
                if (AddedCollageItems.Count >= 2)
                {
                    _collageItem2 = AddedCollageItems[1];
                }
                else
                {
                    _collageItem2 = null;
                }
                return _collageItem2;
            }
            set
            {
                // In OnAddCollageItem the getter has just run and left this field null, so
                // assigning the new item always passes this check and notifies.
                if (_collageItem2 != value)
                {
                    _collageItem2 = value;
                    RaisePropertyChanged(() => CollageItem2);
                }

            }
        }

        CollageItemViewModel _collageItem3;
        public CollageItemViewModel CollageItem3
        {
            get
            {
                // Same pattern for index 2: null until at least three items exist.
                if (AddedCollageItems.Count >= 3)
                {
                    _collageItem3 = AddedCollageItems[2];
                }
                else
                {
                    _collageItem3 = null;
                }
                return _collageItem3;
            }
            set
            {
                if (_collageItem3 != value)
                {
                    _collageItem3 = value;
                    RaisePropertyChanged(() => CollageItem3);
                }


            }
        }

        CollageItemViewModel _collageItem4;
        public CollageItemViewModel CollageItem4
        {
            get
            {
                // Index 3, present only once four items exist.
                if (AddedCollageItems.Count >= 4)
                {
                    _collageItem4 = AddedCollageItems[3];
                }
                else
                {
                    _collageItem4 = null;
                }
                return _collageItem4;
            }
            set
            {
                if (_collageItem4 != value)
                {
                    _collageItem4 = value;
                    RaisePropertyChanged(() => CollageItem4);
                }

            }
        }

        CollageItemViewModel _collageItem5;
        public CollageItemViewModel CollageItem5
        {
            get
            {
                // Index 4, the last position; OnAddCollageItem never creates a sixth slot.
                if (AddedCollageItems.Count >= 5)
                {
                    _collageItem5 = AddedCollageItems[4];
                }
                else
                {
                    _collageItem5 = null;
                }
                return _collageItem5;
            }
            set
            {
                if (_collageItem5 != value)
                {
                    _collageItem5 = value;
                    RaisePropertyChanged(() => CollageItem5);
                }

            }
        }

        /// <summary>
        /// The stepping methods only ever choose the first variant of a tier; the other variants
        /// take effect only when assigned directly.
        /// </summary>
        CollageTemplateMode _templateMode;
        public CollageTemplateMode TemplateMode
        {
            get
            {
                return _templateMode;
            }
            set
            {
                if (_templateMode != value)
                {
                    _templateMode = value;
                    RaisePropertyChanged(() => TemplateMode);
                }
            }
        }

        /// <summary>
        /// Only a different brush instance raises a notification.
        /// </summary>
        SolidColorBrush _backGroundBrush;
        public SolidColorBrush BackGroundBrush
        {
            get
            {
                return _backGroundBrush;
            }
            set
            {
                if (_backGroundBrush != value)
                {
                    _backGroundBrush = value;
                    RaisePropertyChanged(() => BackGroundBrush);
                }
            }
        }

        int _margin;
        public int Margin
        {
            get
            {
                return _margin;
            }
            set
            {
                // Only a real change is pushed to the slots; OnAddCollageItem pushes the stored
                // value again, so slots added later get the same margin.
                if (_margin != value)
                {
                    _margin = value;
                    AssignMargins(value);
                    RaisePropertyChanged(() => Margin);
                }
            }
        }

        /// <summary>
        /// Applies one margin to every occupied slot and skips empty positions; for example, with
        /// three items and a value of 8, slots one to three get 8, while slots four and five are
        /// null and are skipped.
        /// </summary>
        private void AssignMargins(int value)
        {
            if (CollageItem1 != null)
            {
                CollageItem1.Margin = value;
            }

            if (CollageItem2 != null)
            {
                CollageItem2.Margin = value;
            }

            if (CollageItem3 != null)
            {
                CollageItem3.Margin = value;
            }

            if (CollageItem4 != null)
            {
                CollageItem4.Margin = value;
            }

            if (CollageItem5 != null)
            {
                CollageItem5.Margin = value;
            }

        }

        /// <summary>
        /// After ChangeTemplateSelectorVisibility runs, only one of these five visibilities is
        /// Visible.
        /// </summary>
        private Visibility _oneTemplateVisibility = Visibility.Collapsed;
        public Visibility OneTemplateVisibility
        {
            get
            {
                return _oneTemplateVisibility;
            }
            set
            {
                _oneTemplateVisibility = value;
                RaisePropertyChanged(() => OneTemplateVisibility);
            }
        }

        /// <summary>
        /// No initializer, so this starts as Visible, the default Visibility value, which matches
        /// the initial two-picture template.
        /// </summary>
        private Visibility _twoTemplateVisibility;
        public Visibility TwoTemplateVisibility
        {
            get
            {
                return _twoTemplateVisibility;
            }
            set
            {
                _twoTemplateVisibility = value;
                RaisePropertyChanged(() => TwoTemplateVisibility);
            }
        }

        private Visibility _threeTemplateVisibility = Visibility.Collapsed;
        public Visibility ThreeTemplateVisibility
        {
            get
            {
                return _threeTemplateVisibility;
            }
            set
            {
                _threeTemplateVisibility = value;
                RaisePropertyChanged(() => ThreeTemplateVisibility);
            }
        }

        private Visibility _fourTemplateVisibility = Visibility.Collapsed;
        public Visibility FourTemplateVisibility
        {
            get
            {
                return _fourTemplateVisibility;
            }
            set
            {
                _fourTemplateVisibility = value;
                RaisePropertyChanged(() => FourTemplateVisibility);
            }
        }

        private Visibility _fiveTemplateVisibility = Visibility.Collapsed;
        public Visibility FiveTemplateVisibility
        {
            get
            {
                return _fiveTemplateVisibility;
            }
            set
            {
                _fiveTemplateVisibility = value;
                // Showing the five-picture selector also turns adding off, because five is the
                // slot limit. Hiding it does not turn adding back on; ChangeTemplateModeOnRemove
                // does that.
                if (value == Visibility.Visible)
                {
                    IsAddItemEnabled = false;
                }
                RaisePropertyChanged(() => FiveTemplateVisibility);
            }
        }

        /// <summary>
        /// Holds the image given while the list was empty; the setter does not store later values.
        /// </summary>
        BitmapImage _backgroundImage;
        public BitmapImage BackgroundImage
        {
            get
            {
                return _backgroundImage;
            }
            set
            {
                try
                {
                    // With no slots yet, the image seeds the first of two new slots.
                    if (AddedCollageItems.Count <= 0)
                    {
                        _backgroundImage = value;
                        OnAddFirstItem(value);
                    }
                    else
                    {
                        // With slots present, the new value is not used. Only the image stored
                        // earlier is put back into the first slot, and only if that slot has lost
                        // its picture, for example after its remove button cleared it.
                        if (CollageItem1.Image == null)
                        {
                            CollageItem1.Image = _backgroundImage;
                        }
                    }

                }
                catch (Exception ex)
                {

                }

            }
        }

        /// <summary>
        /// Holds the composed result; the setter raises no notification, so bindings are not told
        /// about updates.
        /// </summary>
        BitmapImage _finalImage;
        public BitmapImage FinalImage
        {
            get
            {
                return _finalImage;
            }
            set
            {
                try
                {
                    _finalImage = value;
                }
                catch (Exception ex)
                {

                }

            }
        }
        DelegateCommand _addCollageItemCommand;
        public DelegateCommand AddCollageItemCommand
        {
            get
            {
                if (_addCollageItemCommand == null)
                {
                    // Built on first read with a can-execute check that returns true; whether
                    // adding is allowed is exposed separately through IsAddItemEnabled.
                    _addCollageItemCommand = new DelegateCommand(OnAddCollageItem,
                        () =>
                        {
                            return true;
                        });
                }

                return _addCollageItemCommand;
            }
            set
            {
                _addCollageItemCommand = value;
            }
        }

        /// <summary>
        /// Seeds an empty collage with two slots, both wired to vm_RemoveItem: the first holds the
        /// image and the second is empty. It leaves TemplateMode unchanged, relying on it already
        /// being a two-picture mode, as the constructor sets.
        /// </summary>
        public void OnAddFirstItem(BitmapImage image)
        {
            // Does nothing once any slot exists, so the collage cannot be seeded twice.
            if (AddedCollageItems.Count <= 0)
            {
                CollageItemViewModel addedItems1 = new CollageItemViewModel(image);
                addedItems1.RemoveItem += new EventHandler(vm_RemoveItem);
                AddedCollageItems.Add(addedItems1);

                CollageItemViewModel addedItems2 = new CollageItemViewModel();
                addedItems2.RemoveItem += new EventHandler(vm_RemoveItem);
                AddedCollageItems.Add(addedItems2);
                // The value is unchanged, but announcing it makes bindings refresh the add button.
                RaisePropertyChanged(() => IsAddItemEnabled);

            }
        }

        public void ClearAllCollageItems()
        {
            // Walks from the end, so removing the current element never shifts an index still to
            // be visited. Each removal steps the template down one tier; two slots in a
            // two-picture template end in OnePicTemplate, because that tier does not step lower.
            for (int i = AddedCollageItems.Count - 1; i >= 0; i--)
            {
                // Removing a freshly built delegate works because delegates for the same method
                // and target compare equal.
                AddedCollageItems[i].RemoveItem -= new EventHandler(vm_RemoveItem);
                if (AddedCollageItems.Contains(AddedCollageItems[i]))
                {
                    AddedCollageItems.Remove(AddedCollageItems[i]);
                }
                ChangeTemplateModeOnRemove();
            }
            // The slot getters are derived from the list, so the view must be told to re-read all
            // five positions.
            RaisePropertyChanged(() => CollageItem1);
            RaisePropertyChanged(() => CollageItem2);
            RaisePropertyChanged(() => CollageItem3);
            RaisePropertyChanged(() => CollageItem4);
            RaisePropertyChanged(() => CollageItem5);

        }

        /// <summary>
        /// Fills the first empty position, which is always index Count because positions mirror the
        /// list. For example, with three items CollageItem4 is null, so one item is appended and
        /// the count becomes four; the template then steps up one tier and the current margin is
        /// applied. With five items no branch runs and nothing is added, but IsAddItemEnabled is
        /// still announced.
        /// </summary>
        public void OnAddCollageItem()
        {
            if (CollageItem1 == null)
            {
                CollageItemViewModel CollageItem = new CollageItemViewModel();
                // Subscribing routes this slot's remove button to vm_RemoveItem.
                CollageItem.RemoveItem += new EventHandler(vm_RemoveItem);
                AddedCollageItems.Add(CollageItem);
                CollageItem1 = CollageItem;
                ChangeTemplateMode();
                AssignMargins(this._margin);
            }
            else if (CollageItem2 == null)
            {
                CollageItemViewModel CollageItem = new CollageItemViewModel();
                CollageItem.RemoveItem += new EventHandler(vm_RemoveItem);
                AddedCollageItems.Add(CollageItem);
                CollageItem2 = CollageItem;
                ChangeTemplateMode();
                AssignMargins(this._margin);
            }
            else if (CollageItem3 == null)
            {
                CollageItemViewModel CollageItem = new CollageItemViewModel();
                CollageItem.RemoveItem += new EventHandler(vm_RemoveItem);
                AddedCollageItems.Add(CollageItem);
                CollageItem3 = CollageItem;
                ChangeTemplateMode();
                AssignMargins(this._margin);
            }
            else if (CollageItem4 == null)
            {
                CollageItemViewModel CollageItem = new CollageItemViewModel();
                CollageItem.RemoveItem += new EventHandler(vm_RemoveItem);
                AddedCollageItems.Add(CollageItem);
                CollageItem4 = CollageItem;
                ChangeTemplateMode();
                AssignMargins(this._margin);
            }
            else if (CollageItem5 == null)
            {
                CollageItemViewModel CollageItem = new CollageItemViewModel();
                CollageItem.RemoveItem += new EventHandler(vm_RemoveItem);
                AddedCollageItems.Add(CollageItem);
                CollageItem5 = CollageItem;
                ChangeTemplateMode();
                AssignMargins(this._margin);
            }
            RaisePropertyChanged(() => IsAddItemEnabled);
        }

        /// <summary>
        /// Handles a slot's remove request in stages. A single slot with no picture cancels the
        /// whole operation. A slot that holds a picture only loses the picture and stays. Any other
        /// slot is unhooked and removed, and the template steps down one tier.
        /// </summary>
        private void vm_RemoveItem(object sender, EventArgs e)
        {
            if (sender != null)
            {
                CollageItemViewModel vm = (CollageItemViewModel)sender;
                // Checked before the picture test, so removing the only slot while it is empty
                // ends the session through Cancel rather than leaving zero slots.
                if (AddedCollageItems.Count == 1 && CollageItem1.Image == null)
                {
                    this.CancelCommand.Execute(null);
                    return;
                }
                // A first press on a filled slot empties it; a second press on the now empty slot
                // removes it.
                if (vm.Image != null)
                {
                    vm.Image = null;
                    return;
                }
                vm.RemoveItem -= new EventHandler(vm_RemoveItem);
                if (AddedCollageItems.Contains(vm))
                {
                    AddedCollageItems.Remove(vm);
                }
                ChangeTemplateModeOnRemove();
                // Later items have shifted down, so every position is announced again; removing
                // the second of three slots makes the former third slot CollageItem2 and leaves
                // CollageItem3 null.
                RaisePropertyChanged(() => CollageItem1);
                RaisePropertyChanged(() => CollageItem2);
                RaisePropertyChanged(() => CollageItem3);
                RaisePropertyChanged(() => CollageItem4);
                RaisePropertyChanged(() => CollageItem5);
            }
        }

        /// <summary>
        /// Steps the template down one tier, always to that tier's first variant: any three-picture
        /// variant becomes TwoPicTemplate1, and a five-picture one becomes FourPicTemplate1. Each
        /// branch turns adding back on since a slot was freed, and OnePicTemplate stays as it is.
        /// </summary>
        private void ChangeTemplateModeOnRemove()
        {
            if (this.TemplateMode == CollageTemplateMode.OnePicTemplate)
            {
                this.TemplateMode = CollageTemplateMode.OnePicTemplate;
                IsAddItemEnabled = true;
            }
            else if (this.TemplateMode == CollageTemplateMode.TwoPicTemplate1 ||
                 this.TemplateMode == CollageTemplateMode.TwoPicTemplate2 ||
                 this.TemplateMode == CollageTemplateMode.TwoPicTemplate3 ||
                 this.TemplateMode == CollageTemplateMode.TwoPicTemplate4)
            {
                this.TemplateMode = CollageTemplateMode.OnePicTemplate;
                IsAddItemEnabled = true;
            }
            else if (this.TemplateMode == CollageTemplateMode.ThreePicTemplate1 ||
                this.TemplateMode == CollageTemplateMode.ThreePicTemplate2 ||
                this.TemplateMode == CollageTemplateMode.ThreePicTemplate3 ||
                this.TemplateMode == CollageTemplateMode.ThreePicTemplate4)
            {
                this.TemplateMode = CollageTemplateMode.TwoPicTemplate1;
                IsAddItemEnabled = true;
            }
            else if (this.TemplateMode == CollageTemplateMode.FourPicTemplate1 ||
                this.TemplateMode == CollageTemplateMode.FourPicTemplate2 ||
                this.TemplateMode == CollageTemplateMode.FourPicTemplate3 ||
                this.TemplateMode == CollageTemplateMode.FourPicTemplate4)
            {
                this.TemplateMode = CollageTemplateMode.ThreePicTemplate1;
                IsAddItemEnabled = true;
            }
            else if (this.TemplateMode == CollageTemplateMode.FivePicTemplate1 ||
                this.TemplateMode == CollageTemplateMode.FivePicTemplate2 ||
                this.TemplateMode == CollageTemplateMode.FivePicTemplate3 ||
                this.TemplateMode == CollageTemplateMode.FivePicTemplate4)
            {
                this.TemplateMode = CollageTemplateMode.FourPicTemplate1;
                IsAddItemEnabled = true;
            }
            // Runs after any branch, so the selector groups follow the new mode.
            ChangeTemplateSelectorVisibility();
        }

        /// <summary>
        /// Steps the template up one tier to that tier's first variant; reaching five pictures
        /// turns adding off, and a five-picture template is left unchanged. OnAddCollageItem calls
        /// it once per added slot.
        /// </summary>
        public void ChangeTemplateMode()
        {
            if (this.TemplateMode == CollageTemplateMode.OnePicTemplate)
            {
                this.TemplateMode = CollageTemplateMode.TwoPicTemplate1;
                IsAddItemEnabled = true;
            }
            else if (this.TemplateMode == CollageTemplateMode.TwoPicTemplate1 ||
                this.TemplateMode == CollageTemplateMode.TwoPicTemplate2 ||
                this.TemplateMode == CollageTemplateMode.TwoPicTemplate3 ||
                this.TemplateMode == CollageTemplateMode.TwoPicTemplate4)
            {
                this.TemplateMode = CollageTemplateMode.ThreePicTemplate1;
                IsAddItemEnabled = true;
            }
            else if (this.TemplateMode == CollageTemplateMode.ThreePicTemplate1 ||
                this.TemplateMode == CollageTemplateMode.ThreePicTemplate2 ||
                this.TemplateMode == CollageTemplateMode.ThreePicTemplate3 ||
                this.TemplateMode == CollageTemplateMode.ThreePicTemplate4)
            {
                this.TemplateMode = CollageTemplateMode.FourPicTemplate1;
                IsAddItemEnabled = true;
            }
            else if (this.TemplateMode == CollageTemplateMode.FourPicTemplate1 ||
               this.TemplateMode == CollageTemplateMode.FourPicTemplate2 ||
               this.TemplateMode == CollageTemplateMode.FourPicTemplate3 ||
               this.TemplateMode == CollageTemplateMode.FourPicTemplate4)
            {
                this.TemplateMode = CollageTemplateMode.FivePicTemplate1;
                IsAddItemEnabled = false;
            }

            ChangeTemplateSelectorVisibility();
        }

        /// <summary>
        /// Makes the selector group for the current tier visible and collapses the other four; the
        /// tier conditions do not overlap, so only one group ends up Visible.
        /// </summary>
        private void ChangeTemplateSelectorVisibility()
        {
            if (this.TemplateMode == CollageTemplateMode.OnePicTemplate)
            {
                this.OneTemplateVisibility = Visibility.Visible;
                this.TwoTemplateVisibility = Visibility.Collapsed;
                this.ThreeTemplateVisibility = Visibility.Collapsed;
                this.FourTemplateVisibility = Visibility.Collapsed;
                // Collapsing the five-picture group here does not turn adding back on; the
                // template-stepping methods set IsAddItemEnabled themselves.
                this.FiveTemplateVisibility = Visibility.Collapsed;
            }
            if (this.TemplateMode == CollageTemplateMode.TwoPicTemplate1 ||
                this.TemplateMode == CollageTemplateMode.TwoPicTemplate2 ||
                this.TemplateMode == CollageTemplateMode.TwoPicTemplate3 ||
                this.TemplateMode == CollageTemplateMode.TwoPicTemplate4)
            {
                this.OneTemplateVisibility = Visibility.Collapsed;
                this.TwoTemplateVisibility = Visibility.Visible;
                this.ThreeTemplateVisibility = Visibility.Collapsed;
                this.FourTemplateVisibility = Visibility.Collapsed;
                this.FiveTemplateVisibility = Visibility.Collapsed;
            }
            else if (this.TemplateMode == CollageTemplateMode.ThreePicTemplate1 ||
                this.TemplateMode == CollageTemplateMode.ThreePicTemplate2 ||
                this.TemplateMode == CollageTemplateMode.ThreePicTemplate3 ||
                this.TemplateMode == CollageTemplateMode.ThreePicTemplate4)
            {
                this.OneTemplateVisibility = Visibility.Collapsed;
                this.TwoTemplateVisibility = Visibility.Collapsed;
                this.ThreeTemplateVisibility = Visibility.Visible;
                this.FourTemplateVisibility = Visibility.Collapsed;
                this.FiveTemplateVisibility = Visibility.Collapsed;
            }
            else if (this.TemplateMode == CollageTemplateMode.FourPicTemplate1 ||
               this.TemplateMode == CollageTemplateMode.FourPicTemplate2 ||
               this.TemplateMode == CollageTemplateMode.FourPicTemplate3 ||
               this.TemplateMode == CollageTemplateMode.FourPicTemplate4)
            {
                this.OneTemplateVisibility = Visibility.Collapsed;
                this.TwoTemplateVisibility = Visibility.Collapsed;
                this.ThreeTemplateVisibility = Visibility.Collapsed;
                this.FourTemplateVisibility = Visibility.Visible;
                this.FiveTemplateVisibility = Visibility.Collapsed;
            }
            else if (this.TemplateMode == CollageTemplateMode.FivePicTemplate1 ||
               this.TemplateMode == CollageTemplateMode.FivePicTemplate2 ||
               this.TemplateMode == CollageTemplateMode.FivePicTemplate3 ||
               this.TemplateMode == CollageTemplateMode.FivePicTemplate4)
            {
                this.OneTemplateVisibility = Visibility.Collapsed;
                this.TwoTemplateVisibility = Visibility.Collapsed;
                this.ThreeTemplateVisibility = Visibility.Collapsed;
                this.FourTemplateVisibility = Visibility.Collapsed;
                this.FiveTemplateVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Starts true so the first add is allowed; it becomes false once five slots exist, through
        /// ChangeTemplateMode or FiveTemplateVisibility.
        /// </summary>
        private bool _isAddItemEnabled = true;
        public bool IsAddItemEnabled
        {
            get
            {
                return _isAddItemEnabled;
            }
            set
            {
                _isAddItemEnabled = value;
                RaisePropertyChanged(() => IsAddItemEnabled);
            }
        }


        /// <summary>
        /// Done raises this with this view model as sender and Cancel raises it with a null sender,
        /// so a listener tells completion from cancellation by the sender.
        /// </summary>
        public event EventHandler OperationDone;

        private bool _isDoneEnabled;
		
		/// <summary>
		/// The getter returns true whatever is stored, so bindings always see Done as enabled; the
		/// setter only records the value and notifies.
		/// </summary>
		public bool IsDoneEnabled
        {
            get
            {
                return true;
            }
            set
            {
                _isDoneEnabled = value;
                RaisePropertyChanged(() => IsDoneEnabled);
            }
        }

        /// <summary>
        /// Collapses the remove button on every occupied slot and skips empty positions.
        /// </summary>
        public void HideRemoveButton()
        {
            if (CollageItem1 != null)
            {
                CollageItem1.RemoveButtonVisibility = Visibility.Collapsed;
            }

            if (CollageItem2 != null)
            {
                CollageItem2.RemoveButtonVisibility = Visibility.Collapsed;
            }

            if (CollageItem3 != null)
            {
                CollageItem3.RemoveButtonVisibility = Visibility.Collapsed;
            }

            if (CollageItem4 != null)
            {
                CollageItem4.RemoveButtonVisibility = Visibility.Collapsed;
            }

            if (CollageItem5 != null)
            {
                CollageItem5.RemoveButtonVisibility = Visibility.Collapsed;
            }

        }

        //Done

        DelegateCommand _doneCommand;
        public DelegateCommand DoneCommand
        {
            get
            {
                if (_doneCommand == null)
                {
                    // Created on first read like the other commands, with a can-execute check that
                    // returns true.
                    _doneCommand = new DelegateCommand(Done,
                        () =>
                        {
                            return true;
                        });
                }

                return _doneCommand;
            }
            set
            {
                _doneCommand = value;
            }
        }

        DelegateCommand _cancleCommand;
        public DelegateCommand CancelCommand
        {
            get
            {
                if (_cancleCommand == null)
                {
                    // Besides the view, vm_RemoveItem executes this when the only slot is removed
                    // while empty.
                    _cancleCommand = new DelegateCommand(Cancel,
                        () =>
                        {
                            return true;
                        });
                }

                return _cancleCommand;
            }
            set
            {
                _cancleCommand = value;
            }
        }

        private void Done()
        {
            // OperationDone is invoked without a null check, so a handler must be attached before
            // Done or Cancel runs.
            OperationDone(this, null);
        }

        private void Cancel()
        {
            // A null sender marks cancellation for listeners of OperationDone.
            OperationDone(null, null);
        }

    }

}
