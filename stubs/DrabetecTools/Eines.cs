// Substitut del toolkit DrabetecTools del fabricant: eines de Windows.
using System;

namespace DrabetecTools.Windows;

public static class Eines
{
    // Cert si el procés s'executa elevat (administrador).
    public static bool IsAdministrator => Environment.IsPrivilegedProcess;
}
