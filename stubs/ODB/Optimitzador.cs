// Substitut del model de configuració del servei ODB: taules que l'optimitzador passa d'una taula original a una de definitiva.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ODB
{
    /// <summary>
    /// L'arrel en fa servir TaulesOptimitzar; cada taula, Cfg i VariablesOptimitzar.
    /// </summary>
    public class Optimitzador
    {
        public CfgOptimitzador Cfg { get; set; } = new CfgOptimitzador();

        public ObservableCollection<VariableOptimitzar> VariablesOptimitzar { get; set; } = new ObservableCollection<VariableOptimitzar>();

        public ObservableCollection<Optimitzador> TaulesOptimitzar { get; set; } = new ObservableCollection<Optimitzador>();
    }

    public class CfgOptimitzador : Notificable
    {
        private string taulaOriginal;
        private string taulaDefinitiva;

        public string TaulaOriginal { get => taulaOriginal; set => Canviar(ref taulaOriginal, value); }

        public string TaulaDefinitiva { get => taulaDefinitiva; set => Canviar(ref taulaDefinitiva, value); }

        /// <summary>
        /// Noms de les columnes que disparen l'optimització.
        /// </summary>
        public List<string> VariablesTrigger { get; set; } = new List<string>();
    }

    public class VariableOptimitzar : Notificable
    {
        private string nomDefinitiva;

        public VariableOptimitzar()
        {
        }

        public VariableOptimitzar(string nomOriginal, string tipus)
        {
            NomOriginal = nomOriginal;
            Tipus = tipus;
        }

        public string NomOriginal { get; set; }

        /// <summary>
        /// Tipus SQL de la columna.
        /// </summary>
        public string Tipus { get; set; }

        public string NomDefinitiva { get => nomDefinitiva; set => Canviar(ref nomDefinitiva, value); }
    }
}
