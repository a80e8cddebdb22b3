// Substitut del toolkit DrabetecTools_UI del fabricant: navegació entre pàgines amb història.
using System;
using System.Collections.Generic;
using DrabetecTools_UI.Pages;

namespace DrabetecTools_UI.Tools
{
    /// <summary>
    /// T és l'enumeració de pàgines; la subclasse decideix a TryChangePage com s'obre cada una.
    /// </summary>
    public abstract class Navigation<T>
    {
        /// <summary>
        /// Fals fins que s'obre la primera pàgina, que no deixa cap pàgina enrere.
        /// </summary>
        private bool hiHaPagina;

        public T PasActual { get; private set; }

        /// <summary>
        /// El cim és la pàgina on torna GoBack.
        /// </summary>
        public Stack<T> Anteriors { get; } = new Stack<T>();

        public bool TeAnterior => Anteriors.Count > 0;

        public event Action CloseRequest;
        public event Action<ContentPage> ContentPageRequest;

        /// <summary>
        /// La pàgina actual pot refusar el canvi.
        /// </summary>
        public event Action<Action<bool>> BeginNavigating;

        /// <summary>
        /// Crida canChange(ok, enqueue): ok si la pàgina s'ha obert, enqueue si la pàgina que es
        /// deixa va a la història.
        /// </summary>
        protected abstract void TryChangePage(T pagina, bool enqueue, Action<bool, bool> canChange);

        public void GoTo(T pagina, Action<bool> fet = null)
        {
            Canviar(pagina, true, fet);
        }

        /// <summary>
        /// Sense història torna a l'inici.
        /// </summary>
        public void GoBack()
        {
            if (TeAnterior)
                Canviar(Anteriors.Peek(), false, null);
            else
                GoToStart();
        }

        public virtual void GoToStart()
        {
        }

        public void Close()
        {
            CloseRequest?.Invoke();
        }

        /// <summary>
        /// Crea la pàgina i la demana a l'amfitrió.
        /// </summary>
        protected void Navigate<TPage>(Action<bool> fet) where TPage : ContentPage
        {
            ContentPageRequest?.Invoke(Activator.CreateInstance<TPage>());
            fet?.Invoke(true);
        }

        private void Canviar(T pagina, bool enqueue, Action<bool> fet)
        {
            Action<bool> seguir = pot =>
            {
                if (!pot)
                {
                    fet?.Invoke(false);
                    return;
                }

                TryChangePage(pagina, enqueue, (ok, encuar) =>
                {
                    if (ok)
                    {
                        if (encuar && hiHaPagina)
                            Anteriors.Push(PasActual);
                        PasActual = pagina;
                        hiHaPagina = true;
                    }

                    fet?.Invoke(ok);
                });
            };

            if (BeginNavigating == null)
                seguir(true);
            else
                BeginNavigating(seguir);
        }
    }
}
