// Stand-in for Prism's NotificationObject (not served by any registry here), in the namespace the
// client's view-models import: INotifyPropertyChanged with RaisePropertyChanged by name and by expression.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace WinWELNEFENCommon.Helpers
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises PropertyChanged for the property the expression names, as in RaisePropertyChanged(() => Name).</summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
