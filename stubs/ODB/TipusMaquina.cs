// Substitut del model de configuració del servei ODB: un tipus de màquina de Dades/TipusMaquines.json.
namespace ODB
{
    public class TipusMaquina
    {
        /// <summary>
        /// Valor de CFG_Maquines.Tipus.
        /// </summary>
        public int ID { get; set; }

        public string NomVisible { get; set; }
    }
}

namespace ODB.Servei
{
    public static class ServeiODB
    {
        // Nom del servei de Windows.
        public const string NOM_SERVEI_ODB = "ODB";
    }
}
