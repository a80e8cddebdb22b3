namespace ODB_UI.Estructures
{
    public enum EstatAccioAssistent
    {
        /// <summary>
        /// First member, so it is the default value of the enum.
        /// </summary>
        Pendent, // < En espera
        Deshabilitada, // < Com pendent, però no s'executarà
        Feta, // < Executada amb èxit
        Error // < Error en l'execució
    }
}
