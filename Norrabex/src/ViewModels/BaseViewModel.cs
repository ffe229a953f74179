/*
 * Base for view models that notify bound views of changes; Header raises PropertyChanged on every
 * set, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Norrabex.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private string _header;

        public string Header 
        { 
			get {return _header;}
			set
			{
				_header = value;
				OnPropertyChanged("Header");
			}
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
