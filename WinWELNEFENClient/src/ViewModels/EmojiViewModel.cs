/*
 * Holds the emoji list for one category. The constructor and every change of the selected category
 * call LoadEmojies, which filters the shared SharedDataService.Emojies collection by
 * SelecetdEmojiCategory and publishes the result through EmojisView with a change notification.
 * AddEmoji only records the picked emoji in SelecetdEmoji so bindings see it. EmojiFilter applies
 * the same category test to a single object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using WinWELNEFENClient.Utilities;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.ViewModels
{
    public class EmojiViewModel : BaseViewModel
    {
        #region Constructor

        public EmojiViewModel()
        {
            LoadEmojies();
        }
        #endregion

        #region Properties
        List<Emoji> _emojisView;

        public List<Emoji> EmojisView
        {
            get { return _emojisView; }
            set { _emojisView = value; RaisePropertyChanged(() => EmojisView); }
        }

        Emoji _selectedEmoji;

        public Emoji SelecetdEmoji
        {
            get { return _selectedEmoji; }
            set { _selectedEmoji = value; RaisePropertyChanged(() => SelecetdEmoji); }
        }


       /// <summary>
       /// Defaults to Smiley, so the list loaded by the constructor holds smiley emojis before any
       /// category is chosen.
       /// </summary>
       EmojiCategory _selectedEmojiCategory = EmojiCategory.Smiley;


        public EmojiCategory SelecetdEmojiCategory
        {
            get { return _selectedEmojiCategory; }
            set 
            { 
                _selectedEmojiCategory = value;
                RaisePropertyChanged(() => SelecetdEmojiCategory);
                // Reloads after the field is set, because LoadEmojies reads SelecetdEmojiCategory;
                // the new list replaces EmojisView and raises its own notification.
                LoadEmojies();
              
            }
        }
        #endregion

        #region Public 

        public void AddEmoji(Emoji selecetdEmoji)
        {
            SelecetdEmoji = selecetdEmoji;
        }
        #endregion

        #region Private Methods
        private void LoadEmojies()
        {
            try
            {
                // Cast<Emoji> throws if the shared collection holds any other type; that
                // exception, like any other here, is logged and EmojisView keeps its previous
                // list.
                IEnumerable<Emoji> searchEmojiResult = SharedDataService.Emojies.Cast<Emoji>().Where(em => em.Category == SelecetdEmojiCategory);
                EmojisView = searchEmojiResult.ToList();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }

        private bool EmojiFilter(object item)
        {
            bool accept = false;
            try
            {
                if (item == null)
                {
                    return false;
                }

                // as yields null for a non-Emoji item, so reading Category throws and the catch
                // leaves the default false as the result.
                Emoji resultEmoji = item as Emoji;
                if (SelecetdEmojiCategory == resultEmoji.Category)
                {
                    accept = true;
                }
                else
                {
                    accept = false;
                }
            }
            catch (Exception ex )
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
            return accept;
        }
        #endregion
    }
}
