// Substitut del toolkit DrabetecTools del fabricant: traduccions llegides de L10n.csv.
using System;
using System.Collections.Generic;
using System.IO;

namespace DrabetecTools;

public static class L10n
{
    // Fitxer de traduccions a la carpeta de treball: capçalera amb els idiomes, primera columna el text en català.
    private const string FITXER = "L10n.csv";
    private static readonly object bloqueig = new object();
    private static List<string> idiomes;
    private static Dictionary<string, string[]> textos;
    private static string idioma;

    // Si és cert, els textos que no són al fitxer s'hi afegeixen com a fila nova.
    public static bool AfegirNoTrobats { get; set; }

    // Només s'accepta un idioma que sigui una columna del fitxer; si no, es queda l'anterior.
    public static string IdiomaSeleccionat
    {
        get
        {
            lock (bloqueig)
            {
                Carregar();
                return idioma;
            }
        }
        set
        {
            lock (bloqueig)
            {
                Carregar();
                if (idiomes.Contains(value))
                    idioma = value;
            }
        }
    }

    // Retorna el text traduït a l'idioma seleccionat (o el mateix text) formatat amb els arguments.
    public static string T(string text, params object[] args)
    {
        string traduccio = text;
        lock (bloqueig)
        {
            Carregar();
            if (!textos.TryGetValue(text, out string[] fila) && AfegirNoTrobats)
            {
                if (!File.Exists(FITXER))
                    File.WriteAllText(FITXER, string.Join(";", idiomes) + Environment.NewLine);
                File.AppendAllText(FITXER, text + new string(';', idiomes.Count - 1) + Environment.NewLine);
                textos[text] = new[] { text };
            }
            int columna = idiomes.IndexOf(idioma);
            if (fila != null && columna < fila.Length && fila[columna] != "")
                traduccio = fila[columna];
        }
        return args.Length > 0 ? string.Format(traduccio, args) : traduccio;
    }

    private static void Carregar()
    {
        if (textos != null)
            return;
        textos = new Dictionary<string, string[]>();
        idiomes = new List<string> { "ca" };
        if (File.Exists(FITXER))
        {
            string[] linies = File.ReadAllLines(FITXER);
            if (linies.Length > 0)
                idiomes = new List<string>(linies[0].Split(';'));
            for (int i = 1; i < linies.Length; i++)
            {
                string[] columnes = linies[i].Split(';');
                if (columnes[0] != "")
                    textos[columnes[0]] = columnes;
            }
        }
        idioma = idiomes[0];
    }
}
