// Substitut del toolkit DrabetecTools del fabricant: estats i codis de resultat d'un servei de Windows.
namespace DrabetecTools.Servei;

// Mateixos valors que ServiceControllerStatus, més NoInstalat.
public enum EstatServei
{
    NoInstalat = 0,
    Aturat = 1,
    Iniciant = 2,
    Aturant = 3,
    EnExecucio = 4,
    Reprenent = 5,
    Pausant = 6,
    Pausat = 7
}

public enum EstatServeiCodi
{
    InstalarOk,
    InstalarError,
    DesinstalarOk,
    DesinstalarError,
    IniciarOk,
    IniciarError,
    AturarOk,
    AturarError,
    ReiniciarOk,
    ReiniciarError
}
