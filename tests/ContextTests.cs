/*
 * Checks what Context loads at start-up from the working folder that CarpetaTreball.Preparar sets
 * up. It also checks that an ODB configuration survives a save and reload through DesarConfigODB
 * and CarregarConfigODB. The second test writes to the shared configuration file and then empties
 * it again, so the other tests still see the prepared contents.
 */
using System.Linq;
using ODB;
using Xunit;

namespace ODB_UI.Tests
{
    public class ContextTests
    {
        private static readonly string[] TIPUS = { "Formadora", "Tancadora", "Tapador", "Robot", "Transfer", "Linia", "MXP" };

        [Fact]
        public void InicialitzarCarregaConfiguracioTipusIPlantilles()
        {
            CarpetaTreball.Preparar();

            Assert.True(Context.Inicialitzar());
            ConfiguracioBDD bdd = Context.ConfigODB.ConfiguracioBDD;
            // These values come from the configuration prepared in the working folder, not from
            // defaults set in code.
            Assert.Equal(("127.0.0.1", 1433, "Planta"), (bdd.DireccioIP, bdd.Port, bdd.Nom));
            Assert.NotNull(Context.ServeiODB);

            // Claus que l'assistent busca: els tipus, les submàquines sense xifres i els robots fills sencers.
            ConnexioOPC nova = new ConnexioOPC();
            // TrimEnd strips every trailing 1 to 4, so "MXP_Entrada3" becomes "MXP_Entrada", while
            // "MXP_Robot" stays the same.
            var submaquines = nova.Submaquines.Keys.Select(k => k.TrimEnd('1', '2', '3', '4'));
            // TipusMaquines must hold the plain type names, the submachine names without digits,
            // the full Robot_1 to Robot_4 keys and "Via".
            foreach (string clau in TIPUS.Concat(submaquines).Concat(nova.RobotsFills.Keys).Append("Via"))
                Assert.True(Context.TipusMaquines.ContainsKey(clau), clau);
            // PlantillesMaquina, unlike TipusMaquines, is looked up with the full numbered
            // submachine keys.
            foreach (string clau in TIPUS.Concat(nova.Submaquines.Keys).Concat(nova.RobotsFills.Keys))
                Assert.True(Context.PlantillesMaquina.ContainsKey(clau), clau);
        }

        [Fact]
        public void DesarICarregarRecuperaConnexionsBindingsIOptimitzador()
        {
            CarpetaTreball.Preparar();
            // Loading first makes the test build on the saved file's contents rather than on any
            // earlier in-memory state.
            Context.CarregarConfigODB();

            ConnexioOPC connexio = new ConnexioOPC { ConnectorID = "PAL1", DireccioIP = "127.0.0.1", Port = 4840, TipusMaquina = "MXP", Camares = "21;22" };
            connexio.Submaquines["MXP_Entrada2"] = true;
            connexio.CameresSubmaquines["MXP_Entrada2"] = "23";
            Context.ConfigODB.ConnexionsOPC.Add(connexio);
            BindingOPC binding = new BindingOPC("ns=6;s=::PAL1:EstatId", "PAL1", 100);
            binding.VariablesBDD.Add(new VariableBDDXML("EstatId", "dbo.PAL1_Dades"));
            binding.VariablesEscriureBDD.Add(VariableOPC.ObtenirID("PAL1", "ns=6;s=::PAL1:Trigger"));
            Context.ConfigODB.BindingsOPC.Add(binding);
            Optimitzador taula = new Optimitzador();
            taula.Cfg.TaulaOriginal = "PAL1_Dades";
            taula.VariablesOptimitzar.Add(new VariableOptimitzar("EstatId", "tinyint"));
            Context.ConfigODB.Optimitzador.TaulesOptimitzar.Add(taula);

            // The save and reload round trip is what the assertions below check; every value is
            // read back from the reloaded objects.
            Context.DesarConfigODB();
            Context.CarregarConfigODB();

            ConnexioOPC llegida = Context.ConfigODB.ConnexionsOPC.Single();
            Assert.Equal(("PAL1", 4840, "MXP", "21;22"), (llegida.ConnectorID, llegida.Port, llegida.TipusMaquina, llegida.Camares));
            Assert.Equal(new[] { "MXP_Entrada2" }, llegida.Submaquines.Where(p => p.Value).Select(p => p.Key));
            // All 17 keys set by the constructor must come back, including those still false, not
            // only the one that was enabled.
            Assert.Equal(17, llegida.Submaquines.Count);
            Assert.Equal("23", llegida.CameresSubmaquines["MXP_Entrada2"]);
            BindingOPC bindingLlegit = Context.ConfigODB.BindingsOPC.Single();
            Assert.Equal(("ns=6;s=::PAL1:EstatId", "PAL1", 100), (bindingLlegit.VariableOPC.NodeID, bindingLlegit.VariableOPC.ConnectorID, bindingLlegit.VariableOPC.FrequenciaLlegir));
            Assert.Equal("dbo.PAL1_Dades", bindingLlegit.VariablesBDD.Single().Taula);
            // The two lists are compared by their elements, so the IDs built by ObtenirID must
            // match after the reload.
            Assert.Equal(binding.VariablesEscriureBDD, bindingLlegit.VariablesEscriureBDD);
            Optimitzador taulaLlegida = Context.ConfigODB.Optimitzador.TaulesOptimitzar.Single();
            Assert.Equal("PAL1_Dades", taulaLlegida.Cfg.TaulaOriginal);
            Assert.Equal("tinyint", taulaLlegida.VariablesOptimitzar.Single().Tipus);

            // Torna ODB.xml com era per als altres tests.
            Context.ConfigODB.ConnexionsOPC.Clear();
            Context.ConfigODB.BindingsOPC.Clear();
            Context.ConfigODB.Optimitzador.TaulesOptimitzar.Clear();
            Context.DesarConfigODB();
        }
    }
}
