/*
 * Enumerates the application's pages and the creation assistant's steps; members take implicit
 * values in declaration order.
 */
using DrabetecTools;

namespace ODB_UI.Eines
{
    internal enum Pagines
    {

        //********* PAGINES ***********
        Iniciar,
        Inici,
        Log,
        Configuracio,
        EstatServei,
        CarregarConfigPlc,
        //*****************************
        //*** ASSISTENT DE CREACIÓ ****
        Assistent_BDD,
        Assistent_Maquines,
        Assistent_Resum
        //*****************************

    }
}
