// Substitut del toolkit DrabetecTools del fabricant: dades de versió d'un assembly.
using System.IO;
using System.Reflection;

namespace DrabetecTools;

public static class EinesGenerals
{
    public static string GetAssemblyName(Assembly assembly)
    {
        return assembly.GetName().Name;
    }

    public static string GetAssemblyNameVersion(Assembly assembly)
    {
        return assembly.GetName().Name + " " + assembly.GetName().Version;
    }

    public static string GetAssemblyNameVersionShort(Assembly assembly)
    {
        return assembly.GetName().Name + " v" + assembly.GetName().Version.ToString(3);
    }

    // Data de compilació: la de l'última escriptura del fitxer de l'assembly.
    public static string GetAssemblyBuild(Assembly assembly)
    {
        return File.GetLastWriteTime(assembly.Location).ToString("yyyy-MM-dd HH:mm:ss");
    }

    // Revisió del repositori: el que segueix '+' a la versió informativa.
    public static string GetRepositoryRevision(Assembly assembly)
    {
        string versio = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
        int i = versio.IndexOf('+');
        return i < 0 ? "" : versio.Substring(i + 1);
    }
}
