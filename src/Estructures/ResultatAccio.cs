/*
 * Carries an assistant step's state and message; ToString gives the text that
 * AccioAssistent.Executar shows as Resultat.
 */
namespace ODB_UI.Estructures
{
    public class ResultatAccio
    {
        public ResultatAccio(EstatAccioAssistent estat, string missatge)
        {
            this.Estat = estat;
            this.Missatge = missatge;
        }

        public ResultatAccio(EstatAccioAssistent estat, string missatge, string excepcio)
        {
            this.Estat = estat;
            this.Missatge = missatge;
            this.Excepcio = excepcio;
        }

        public EstatAccioAssistent Estat { get; set; }

        public string Missatge { get; set; }

        public string Excepcio { get; set; }

        public override string ToString()
        {
            // For example, message Taula creada with no exception gives "Taula creada."; with
            // exception timeout it gives "Taula creada: timeout".
            if (string.IsNullOrEmpty(this.Excepcio))
            {
                return this.Missatge + ".";
            }

            return this.Missatge + ": " + this.Excepcio;
        }
    }
}
