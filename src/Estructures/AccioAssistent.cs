/*
 * Holds one step of an assistant: its label, a function to run and the outcome, raising
 * PropertyChanged for Estat, Text and Resultat so a bound view refreshes. Executar runs the
 * function and copies its ResultatAccio into Estat and Resultat, turning any exception into the
 * Error state.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DrabetecTools;

namespace ODB_UI.Estructures
{
    public class AccioAssistent : INotifyPropertyChanged
    {
        private EstatAccioAssistent estat;

        private string text;

        public EstatAccioAssistent Estat
        {
            get
            {
                return this.estat;
            }
            set
            {
                // Equal values return early, so no event is raised and Resultat is not cleared.
                if (this.estat == value)
                {
                    return;
                }

                this.estat = value;
                this.OnPropertyChanged("Estat");

                // Returning to Pendent or Deshabilitada clears the previous result text. Feta and
                // Error leave it for Executar to fill.
                switch (this.estat)
                {
                    case EstatAccioAssistent.Pendent:
                        this.Resultat = "";
                        break;

                    case EstatAccioAssistent.Deshabilitada:
                        this.Resultat = "";
                        break;
                }
            }
        }

        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                if (this.text == value)
                {
                    return;
                }

                this.text = value;
                this.OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Funció a executar
        /// </summary>
        private Func<ResultatAccio> accio;

        private string resultat;

        public AccioAssistent(string _text, Func<ResultatAccio> _accio)
        {
            // Pendent is the field's default value, so this assignment returns early and Resultat
            // stays null until it is set.
            this.Estat = EstatAccioAssistent.Pendent;
            this.Text = _text;
            this.accio = _accio;
        }

        /// <summary>
        /// Crea una acció amb un estat inicial i sense funció a executar.
        /// </summary>
        /// <param name="_estat"></param>
        /// <param name="_text"></param>
        public AccioAssistent(EstatAccioAssistent _estat, string _text)
        {
            // accio stays null here. Executar would invoke it anyway, and the resulting exception
            // lands in its catch, giving Error.
            this.Estat = _estat;
            this.Text = _text;
        }

        public string Resultat
        {
            get
            {
                return this.resultat;
            }
            set
            {
                if (this.resultat == value)
                {
                    return;
                }

                this.resultat = value;
                this.OnPropertyChanged("Resultat");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public void Executar()
        {
            try
            {
                ResultatAccio result = this.accio();
                // Estat is set before Resultat because the Estat setter clears Resultat for
                // Pendent and Deshabilitada; the reverse order would erase the text just written.
                this.Estat = result.Estat;
                this.Resultat = result.ToString();
            }
            catch (Exception ex)
            {
                Estat = EstatAccioAssistent.Error;
                Resultat = L10n.T("Error executant l'acció") + " \"" + Text + "\": " + ex.Message;
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
