// Substitut del toolkit DrabetecTools_UI del fabricant: base de les pàgines que mostra MainWindow.
using System;
using System.Windows.Controls;

namespace DrabetecTools_UI.Pages
{
    public class ContentPage : UserControl, IDisposable
    {
        /// <summary>
        /// MainWindow el posa al títol de la finestra.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Es crida abans de deixar la pàgina; per defecte la deixa anar.
        /// </summary>
        public virtual void OnSwitchingAway(Action<bool> canContinue)
        {
            canContinue?.Invoke(true);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
