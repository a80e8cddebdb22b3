// Substitut del toolkit DrabetecTools_UI del fabricant: nivells de seguretat i permisos d'Usuaris.xml.
// Sense cap tipus WPF: els tests de Linux el fan servir.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DrabetecTools_UI.Tools
{
    /// <summary>
    /// Element Nivell d'Usuaris.xml: &lt;Nivell Nom="..." Codi="..."&gt;&lt;Permis&gt;Inici&lt;/Permis&gt;...
    /// Codi buit és el nivell anònim.
    /// </summary>
    public class Nivell
    {
        [XmlAttribute]
        public string Nom { get; set; }

        [XmlAttribute]
        public string Codi { get; set; }

        [XmlElement("Permis")]
        public List<string> Permisos { get; set; } = new List<string>();
    }

    public static class Usuaris
    {
        public static List<Nivell> Nivells { get; private set; } = new List<Nivell>();

        /// <summary>
        /// Índex a Nivells; -1 abans del primer inici de sessió.
        /// </summary>
        public static int NivellActual { get; private set; } = -1;

        /// <summary>
        /// (anterior, actual).
        /// </summary>
        public static event Action<int, int> NivellSeguretatCanviat;

        /// <summary>
        /// Demana un inici de sessió; l'argument rep si s'ha fet.
        /// </summary>
        public static event Action<Action<bool>> NecessitaIniciSessio;

        /// <summary>
        /// Llegeix &lt;Usuaris&gt; amb els seus &lt;Nivell&gt;.
        /// </summary>
        public static bool Inicialitzar(string fitxer)
        {
            if (!File.Exists(fitxer))
                return false;
            using (var reader = new StreamReader(fitxer))
                Nivells = (List<Nivell>)new XmlSerializer(typeof(List<Nivell>), new XmlRootAttribute("Usuaris"))
                    .Deserialize(reader);
            return Nivells.Count > 0;
        }

        /// <summary>
        /// Fals, sense canviar res, si cap nivell té aquest codi.
        /// </summary>
        public static bool IniciSessio(string codi)
        {
            var nivell = Nivells.FindIndex(n => n.Codi == codi);
            if (nivell < 0)
                return false;
            if (nivell != NivellActual)
            {
                var anterior = NivellActual;
                NivellActual = nivell;
                NivellSeguretatCanviat?.Invoke(anterior, nivell);
            }
            return true;
        }

        /// <summary>
        /// permis és un valor de l'enumeració PermisODB del programa; es compara pel nom.
        /// </summary>
        public static bool TePermis(Enum permis)
        {
            return NivellActual >= 0 && Nivells[NivellActual].Permisos.Contains(permis.ToString());
        }

        public static void VerificarPermis(Enum permis, Action<bool> fet)
        {
            NecessitaPermis(permis, fet);
        }

        /// <summary>
        /// Si el nivell actual no el té, demana un inici de sessió i respon amb el nivell que en
        /// resulti.
        /// </summary>
        public static void NecessitaPermis(Enum permis, Action<bool> fet)
        {
            if (TePermis(permis))
                fet?.Invoke(true);
            else if (NecessitaIniciSessio == null)
                fet?.Invoke(false);
            else
                NecessitaIniciSessio(r => fet?.Invoke(TePermis(permis)));
        }
    }
}
