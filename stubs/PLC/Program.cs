// Substitut dels PLC de la línia per al substitut de SCPLibrary: escolta a 127.0.0.1:<port> i, a cada
// connexió, escriu una línia per cada identificador de node rebut com a argument i la tanca.
// Ús: dotnet run --project stubs/PLC -- <port> <node id>...
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PLC
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string resposta = string.Concat(Array.ConvertAll(args[1..], node => node + "\n"));
            byte[] dades = Encoding.UTF8.GetBytes(resposta);

            TcpListener escolta = new TcpListener(IPAddress.Loopback, port);
            escolta.Start();
            Console.WriteLine($"PLC escoltant a 127.0.0.1:{port}");
            while (true)
            {
                using (TcpClient client = escolta.AcceptTcpClient())
                {
                    try
                    {
                        client.GetStream().Write(dades, 0, dades.Length);
                    }
                    catch (IOException)
                    {
                        // El client ha tancat abans de llegir (comprovació de connexió): no cal fer res.
                    }
                }
            }
        }
    }
}
