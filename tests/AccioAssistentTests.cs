/*
 * Runs three AccioAssistent actions (one finished, one returning an error, one that throws) and
 * checks the state and text each shows after Executar. A thrown exception is expected to end in
 * the Error state, with a message naming the action, rather than escaping the test.
 */
using System;
using ODB_UI.Estructures;
using Xunit;

namespace ODB_UI.Tests
{
    public class AccioAssistentTests
    {
        [Fact]
        public void ExecutarMostraElResultatOLError()
        {
            CarpetaTreball.Preparar();

            var feta = new AccioAssistent("Crear taules", () => new ResultatAccio(EstatAccioAssistent.Feta, "Taules creades"));
            feta.Executar();
            // A finished result is expected to gain a closing full stop: "Taules creades" is shown
            // as "Taules creades.".
            Assert.Equal((EstatAccioAssistent.Feta, "Taules creades."), (feta.Estat, feta.Resultat));

            var ambError = new AccioAssistent("Crear taules", () => new ResultatAccio(EstatAccioAssistent.Error, "Error", "timeout"));
            ambError.Executar();
            // For an error result, the detail "timeout" is expected after the message and a colon.
            Assert.Equal((EstatAccioAssistent.Error, "Error: timeout"), (ambError.Estat, ambError.Resultat));

            var llanca = new AccioAssistent("Crear taules", () => throw new InvalidOperationException("sense connexió"));
            llanca.Executar();
            Assert.Equal((EstatAccioAssistent.Error, "Error executant l'acció \"Crear taules\": sense connexió"), (llanca.Estat, llanca.Resultat));
        }
    }
}
