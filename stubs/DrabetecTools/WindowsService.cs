// Substitut del toolkit DrabetecTools del fabricant: control d'un servei de Windows.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading.Tasks;
using DrabetecTools.Servei;

namespace DrabetecTools.Windows;

public class WindowsService : INotifyPropertyChanged
{
    private readonly string nom;
    private readonly string rutaExe;
    private EstatServei estat;

    public event PropertyChangedEventHandler PropertyChanged;

    public WindowsService(string nom, string rutaExe)
    {
        this.nom = nom;
        this.rutaExe = rutaExe;
        RefrescarEstat();
    }

    public EstatServei Estat
    {
        get { return estat; }
        private set
        {
            if (estat == value)
                return;
            estat = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Estat)));
        }
    }

    // Llegeix l'estat real; si el servei no existeix (o no hi ha serveis de Windows) és NoInstalat.
    public void RefrescarEstat()
    {
        EstatServei nou;
        try
        {
            using (var sc = new ServiceController(nom))
                nou = (EstatServei)(int)sc.Status;
        }
        catch (Exception)
        {
            nou = EstatServei.NoInstalat;
        }
        Estat = nou;
    }

    public void Instalar(Action<EstatServeiCodi, Exception> fet, int timeout)
    {
        Executar(() => Sc(timeout, "create", nom, "binPath=", rutaExe, "start=", "auto"),
            EstatServeiCodi.InstalarOk, EstatServeiCodi.InstalarError, fet);
    }

    public void Desinstalar(Action<EstatServeiCodi, Exception> fet, int timeout)
    {
        Executar(() => Sc(timeout, "delete", nom), EstatServeiCodi.DesinstalarOk, EstatServeiCodi.DesinstalarError, fet);
    }

    public void Iniciar(Action<EstatServeiCodi, Exception> fet, int timeout)
    {
        Executar(() => Canviar(true, false, timeout), EstatServeiCodi.IniciarOk, EstatServeiCodi.IniciarError, fet);
    }

    public void Aturar(Action<EstatServeiCodi, Exception> fet, int timeout)
    {
        Executar(() => Canviar(false, true, timeout), EstatServeiCodi.AturarOk, EstatServeiCodi.AturarError, fet);
    }

    public void Reiniciar(Action<EstatServeiCodi, Exception> fet, int timeout)
    {
        Executar(() => Canviar(true, true, timeout), EstatServeiCodi.ReiniciarOk, EstatServeiCodi.ReiniciarError, fet);
    }

    // Fa l'acció en un fil de fons i crida fet una sola vegada amb el codi d'èxit o d'error.
    private static void Executar(Action accio, EstatServeiCodi ok, EstatServeiCodi error, Action<EstatServeiCodi, Exception> fet)
    {
        Task.Run(() =>
        {
            try
            {
                accio();
            }
            catch (Exception ex)
            {
                fet(error, ex);
                return;
            }
            fet(ok, null);
        });
    }

    // Atura (si no ho està) i/o inicia el servei, esperant cada estat fins al timeout (ms).
    private void Canviar(bool iniciar, bool aturar, int timeout)
    {
        using (var sc = new ServiceController(nom))
        {
            if (aturar && sc.Status != ServiceControllerStatus.Stopped)
            {
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeout));
            }
            if (iniciar)
            {
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeout));
            }
        }
    }

    // Executa sc.exe; el codi de sortida és un error de Win32.
    private static void Sc(int timeout, params string[] arguments)
    {
        var psi = new ProcessStartInfo("sc.exe", arguments) { CreateNoWindow = true };
        using (var p = Process.Start(psi))
        {
            if (!p.WaitForExit(timeout))
                throw new System.TimeoutException("sc.exe " + arguments[0]);
            if (p.ExitCode != 0)
                throw new Win32Exception(p.ExitCode);
        }
    }
}
