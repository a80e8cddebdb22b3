// Substitut del toolkit DrabetecTools_UI del fabricant: base dels overlays (Login, MessageOverlay, Wait).
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DrabetecTools_UI.Overlays
{
    public class OverlayBase : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Fons enfosquit que tapa la finestra (l'overlay és modal) i caixa centrada amb el títol
        /// a sobre del contingut.
        /// </summary>
        private const string PLANTILLA =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='UserControl'>" +
            "<Grid Background='#80000000'><Border Background='White' BorderBrush='Gray' BorderThickness='1' Padding='10' " +
            "HorizontalAlignment='Center' VerticalAlignment='Center'><StackPanel>" +
            "<TextBlock FontWeight='Bold' Text='{Binding Title, RelativeSource={RelativeSource TemplatedParent}}'/>" +
            "<ContentPresenter/></StackPanel></Border></Grid></ControlTemplate>";

        private string title;

        public OverlayBase()
        {
            Template = (ControlTemplate)XamlReader.Parse(PLANTILLA);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// L'amfitrió (MainWindow) el treu de pantalla.
        /// </summary>
        public event EventHandler CloseRequest;

        public event EventHandler Closed;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool? OverlayResult { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Close()
        {
            CloseRequest?.Invoke(this, EventArgs.Empty);
        }

        public void OnClosed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// No allibera res: MessageOverlay.Show el crida just després de mostrar-lo i l'overlay ha
        /// de seguir funcionant fins que es tanca.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
