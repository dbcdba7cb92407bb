/*
 * Change-notifying model contract whose five persistence operations each return a bool.
 */
using System.ComponentModel;

namespace WinWELNEFENDataLibrary.Models
{
    public interface ModelBase : INotifyPropertyChanged 
    {
        bool Save();
        bool Insert();
        bool Delete();
        bool Update();
        bool Reload();
    }
}
