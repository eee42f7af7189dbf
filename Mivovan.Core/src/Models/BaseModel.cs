/*
 * Base for models that notify bindings of property changes; when no name is passed,
 * OnPropertyChanged uses the caller's member name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mivovan.Core.Models
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
