using System;
using System.IO;
using Xunit;

// Context i el creador de taules treballen amb rutes relatives a la carpeta de treball: cap test en paral·lel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ODB_UI.Tests
{
    /// <summary>
    /// Carpeta de treball temporal com la del programa: els fitxers de src/ a "src" i Dades/ on el codi el busca
    /// ("../Dades" i "..\Dades", que a Linux és un sol nom de carpeta). Context queda inicialitzat.
    /// </summary>
    internal static class CarpetaTreball
    {
        private static string treball;

        public static string Preparar()
        {
            if (treball != null)
            {
                Directory.SetCurrentDirectory(treball);
                return treball;
            }
            string repo = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "ODB_UI.sln")))
                repo = Path.GetDirectoryName(repo);
            string arrel = Path.Combine(Path.GetTempPath(), "odb_ui_tests_" + Guid.NewGuid().ToString("N"));
            treball = Path.Combine(arrel, "src");
            Directory.CreateDirectory(treball);
            foreach (string fitxer in new[] { "ODB.xml", "Usuaris.xml", "LogViewer.xcfg", "L10n.csv" })
                File.Copy(Path.Combine(repo, "src", fitxer), Path.Combine(treball, fitxer));
            Copiar(Path.Combine(repo, "Dades"), Path.Combine(arrel, "Dades"));
            Copiar(Path.Combine(repo, "Dades"), Path.Combine(treball, @"..\Dades"));
            Directory.SetCurrentDirectory(treball);
            Context.Inicialitzar();
            return treball;
        }

        private static void Copiar(string origen, string desti)
        {
            foreach (string carpeta in Directory.GetDirectories(origen, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(carpeta.Replace(origen, desti));
            foreach (string fitxer in Directory.GetFiles(origen, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fitxer.Replace(origen, desti)));
                File.Copy(fitxer, fitxer.Replace(origen, desti), true);
            }
        }
    }
}
