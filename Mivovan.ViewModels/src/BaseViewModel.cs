/*
 * Base for view models that raises INotifyPropertyChanged notifications for bindings and offers an
 * overridable Clear hook that does nothing by default.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mivovan.ViewModels
{
  public class BaseViewModel : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      var handler = this.PropertyChanged;

      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public virtual void Clear() { }
  }
}
