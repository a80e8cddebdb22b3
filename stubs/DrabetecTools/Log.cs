// Substitut del toolkit DrabetecTools del fabricant: registre en fitxer amb rotació.
using System;
using System.IO;

namespace DrabetecTools;

public enum LMType
{
    Message,
    Warning,
    Error
}

public enum LMLevel
{
    Normal,
    Error
}

public static class Log
{
    private static readonly object bloqueig = new object();
    private static string directori;
    private static string nom;
    private static int midaMax;
    private static int numMax;

    // Escriu a <directori>/<nom>.log; quan passa de midaMaxFitxer bytes el rota i en guarda numMaxFitxers.
    public static void Init(string directori, string nom, int midaMaxFitxer, int numMaxFitxers)
    {
        Directory.CreateDirectory(directori);
        lock (bloqueig)
        {
            Log.directori = directori;
            Log.nom = nom;
            midaMax = midaMaxFitxer;
            numMax = numMaxFitxers;
        }
    }

    public static void Write(string text, LMType tipus)
    {
        Write(text, null, tipus, LMLevel.Normal);
    }

    public static void Write(string text, LMType tipus, LMLevel nivell)
    {
        Write(text, null, tipus, nivell);
    }

    // Afegeix una línia datada; abans d'Init no escriu res.
    public static void Write(string text, string detall, LMType tipus, LMLevel nivell)
    {
        lock (bloqueig)
        {
            if (directori == null)
                return;
            string ruta = Fitxer(0);
            if (File.Exists(ruta) && new FileInfo(ruta).Length > midaMax)
            {
                for (int i = numMax - 1; i > 0; i--)
                {
                    if (File.Exists(Fitxer(i - 1)))
                        File.Move(Fitxer(i - 1), Fitxer(i), true);
                }
                File.Delete(ruta);
            }
            File.AppendAllText(ruta, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{tipus}\t{nivell}\t{text}\t{detall}{Environment.NewLine}");
        }
    }

    // Fitxer 0 és l'actual (<nom>.log); els antics són <nom>.1.log, <nom>.2.log...
    private static string Fitxer(int i)
    {
        return Path.Combine(directori, i == 0 ? nom + ".log" : $"{nom}.{i}.log");
    }
}
