/*
 * Checks the table-creation tools without a database server. CrearMaquines and CrearDBMaquines
 * must reject bad arguments and must wrap the SQL failure in a message that names the machine or
 * database. The tests also check how ScriptEditor splits a script file into batches and how it
 * substitutes the database name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ODB_UI.CreadorTaulesBDD;
using Xunit;

namespace ODB_UI.Tests
{
    public class CreadorTaulesTests
    {
        // Un port tancat d'aquesta màquina: el servidor no respon.
        private const string SENSE_SERVIDOR = "Data Source=127.0.0.1,1;Initial Catalog=Planta;User ID=sa;Password=x;Connect Timeout=2";

        /// <summary>
        /// Calls CrearMaquines with empty lists and false, expects an exception and returns only
        /// its message.
        /// </summary>
        private static string Crear(string nom, string tipus, int inicial, int final, string prefix = "")
        {
            return Assert.ThrowsAny<Exception>(() => ControladorObjectesPersistents.CrearMaquines(SENSE_SERVIDOR, nom, tipus,
                inicial, final, prefix, new List<string>(), new List<string>(), false)).Message;
        }

        [Fact]
        public void CrearMaquinesRebutjaIndexsITipusIncorrectes()
        {
            CarpetaTreball.Preparar();

            Assert.Equal("L'índex final no pot ser inferior a l'índex inicial.", Crear("F", "Formadora", 2, 1));
            // With -1 and 0 the final index is not below the initial one, so this case reaches the
            // check for negative indexes.
            Assert.Equal("Els índexs no poden ser negatius.", Crear("F", "Formadora", -1, 0));
            Assert.Equal("El tipus Desconegut no existeix", Crear("F", "Desconegut", 0, 0));
        }

        [Fact]
        public void CrearMaquinesSenseServidorDonaErrorDeLaMaquinaAmbElDeLScript()
        {
            CarpetaTreball.Preparar();

            // Un rang numerat anomena cada màquina <nom>_<prefix><i>; la primera ja falla amb l'error de l'script.
            Assert.StartsWith("No s'ha pogut crear la màquina Tanc_L3 : Error executant script a la BDD:", Crear("Tanc", "Tancadora", 3, 5, "L"));
        }

        [Fact]
        public void CrearBaseDeDades()
        {
            CarpetaTreball.Preparar();

            // NOM_DB is replaced by Planta2; each batch is trimmed and blank batches are dropped
            // before the checks.
            string[] lots = ScriptEditor.ReadAndReplace("../Dades/ScriptsBDD/ScriptsCFG/CFG/DB_CFG.sql", "NOM_DB", "Planta2")
                .Select(l => l.Trim()).Where(l => l != "").ToArray();
            Assert.Equal(new[] { "CREATE DATABASE [Planta2]", "USE [Planta2]" }, lots.Take(2));
            // Each table batch is cut at its first "(" and the "CREATE TABLE dbo." prefix is
            // removed, so "CREATE TABLE dbo.CFG_Linies(..." gives "CFG_Linies".
            Assert.Equal(new[] { "CFG_Linies", "CFG_Maquines", "CFG_SubMaquines" },
                lots.Skip(2).Select(l => l.Substring(0, l.IndexOf('(')).Replace("CREATE TABLE dbo.", "")));
            Assert.DoesNotContain(lots, l => l.Contains("NOM_DB"));

            string missatge = Assert.ThrowsAny<Exception>(() => ControladorObjectesPersistents.CrearDBMaquines(SENSE_SERVIDOR, "Planta2")).Message;
            Assert.StartsWith("No s'ha pogut crear la base de dades Planta2 : Error executant script a la BDD:", missatge);
        }

        [Fact]
        public void ScriptEditorSeparaLotsPerGOCapcaleresILiniesBuides()
        {
            CarpetaTreball.Preparar();
            File.WriteAllLines("prova.sql", new[] { "/*** capçalera ***/", "SELECT 1", "FROM T", "GO", "SELECT 4", "", "SELECT 2", "/*** fi ***/", "SELECT 3" });

            string n = Environment.NewLine;
            // The batches follow the file in order. The opening header closes an empty batch,
            // giving "", and GO closes "SELECT 1" and "FROM T". The blank line closes "SELECT 4",
            // the "fi" header closes "SELECT 2", and the end of the file closes "SELECT 3". Every
            // kept line ends with NewLine.
            Assert.Equal(new[] { "", "SELECT 1" + n + "FROM T" + n, "SELECT 4" + n, "SELECT 2" + n, "SELECT 3" + n }, ScriptEditor.Read("prova.sql"));
            // Parse_to_single_query must split the same lines into the same batches as
            // ScriptEditor.Read.
            Assert.Equal(ScriptEditor.Read("prova.sql"), ODB_UI.Eines.ScriptsPreprocUtility.Parse_to_single_query(File.ReadAllLines("prova.sql")));
            // Assert.Throws needs the exact type Exception, not a subclass, for a file that does
            // not exist.
            Assert.Throws<Exception>(() => ScriptEditor.Read("no_existeix.sql"));
        }
    }
}
