/*
 * Base class for client view models that gives each one an overridable InitializeData hook, called
 * once from the constructor.
 */
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Views;
using WinWELNEFENClient.Helpers;
using System.ServiceModel;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENCommon.Helpers;

namespace WinWELNEFENClient.ViewModels
{
    public abstract class BaseViewModel : NotificationObject
    {
        #region Constructor

        public BaseViewModel()
        {
            // The override runs before the derived constructor body, after only the derived field
            // initializers.
            InitializeData();
        }

        #endregion

        #region Methods

        public virtual void InitializeData()
        {
        }
        #endregion
    }
}
