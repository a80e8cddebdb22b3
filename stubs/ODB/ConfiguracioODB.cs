// Substitut del model de configuració del servei ODB (assemblat del servei): l'arrel d'ODB.xml.
using System.Collections.ObjectModel;

namespace ODB
{
    public class ConfiguracioODB
    {
        public ConfiguracioLog ConfiguracioLog { get; set; } = new ConfiguracioLog();

        public ConfiguracioL10n ConfiguracioL10n { get; set; } = new ConfiguracioL10n();

        public ConfiguracioBDD ConfiguracioBDD { get; set; } = new ConfiguracioBDD();

        public ObservableCollection<ConnexioOPC> ConnexionsOPC { get; set; } = new ObservableCollection<ConnexioOPC>();

        public ObservableCollection<BindingOPC> BindingsOPC { get; set; } = new ObservableCollection<BindingOPC>();

        /// <summary>
        /// Només se'n fa servir TaulesOptimitzar.
        /// </summary>
        public Optimitzador Optimitzador { get; set; } = new Optimitzador();
    }

    public class ConfiguracioLog
    {
        public string Directori { get; set; }

        public int MidaMaxFitxer { get; set; }

        public int NumMaxFitxers { get; set; }
    }

    public class ConfiguracioL10n
    {
        public bool AfegirNoTrobats { get; set; }

        public string IdiomaSeleccionat { get; set; }
    }

    public class ConfiguracioBDD
    {
        public string DireccioIP { get; set; }

        public int Port { get; set; }

        public string Nom { get; set; }

        public string Usuari { get; set; }

        public string Contrasenya { get; set; }

        public string Pais { get; set; }

        public string Continent { get; set; }

        /// <summary>
        /// El servidor SQL Server sense base de dades; no acaba en ';'.
        /// </summary>
        public string ServConnectionString => $"Data Source={DireccioIP},{Port};User ID={Usuari};Password={Contrasenya}";

        /// <summary>
        /// El mateix servidor amb la base de dades Nom.
        /// </summary>
        public string ConnectionString => ServConnectionString + $";Initial Catalog={Nom}";
    }
}
