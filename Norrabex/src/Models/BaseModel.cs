/*
 * Base for bindable models. A subclass calls OnPropertyChanged from a setter, and the compiler
 * supplies the calling property's name, so bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Norrabex.Models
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
