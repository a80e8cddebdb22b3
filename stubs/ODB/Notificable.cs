// Substitut del model de configuració del servei ODB: base que avisa les vistes dels canvis.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ODB
{
    public abstract class Notificable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Canviar<T>(ref T camp, T valor, [CallerMemberName] string nom = null)
        {
            camp = valor;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nom));
        }
    }
}
