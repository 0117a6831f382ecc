using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Portal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brivevio.Tests
{
    /// <summary>
    /// The app as the README starts it (Brivevio.dll on the device stand-in), in its own process
    /// with its own HOME, against a portal stand-in on a free loopback port.
    /// </summary>
    public sealed class Aparelho : IDisposable
    {
        readonly Process _processo;

        public Aparelho(string home, string urlService, params string[] extras)
        {
            // AppContext.BaseDirectory is the test output folder, such as bin/Debug/net10.0, so
            // its parent's name (Debug or Release) selects the app build of the same
            // configuration.
            var config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            var dll = Path.Combine(Raiz(), "Brivevio", "bin", config, "net10.0", "Brivevio.dll");
            // Stdin is redirected so that commands can be written, and stdout is read as UTF-8 so
            // that accented screen text compares equal in assertions.
            var inicio = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
            inicio.ArgumentList.Add(dll);
            foreach (var extra in extras)
                inicio.ArgumentList.Add(extra);
            inicio.Environment["HOME"] = home;
            inicio.Environment["URL_SERVICE"] = urlService;
            _processo = Process.Start(inicio);
            // Stderr is drained and discarded, so the child cannot stall on a full error pipe
            // while the test blocks reading stdout.
            _processo.ErrorDataReceived += (s, e) => { };
            _processo.BeginErrorReadLine();
            // Blocks until the app prints its first screen, so a new Aparelho already shows the
            // app's start screen.
            Tela = LeTela();
        }

        /// <summary>
        /// The screen after the last command.
        /// </summary>
        public string Tela { get; private set; }

        /// <summary>
        /// Each command is sent only after the previous one's screen has been read, which keeps
        /// commands and screens in step. Only the last screen is returned, and it is also kept in
        /// Tela.
        /// </summary>
        public string Comando(params string[] comandos)
        {
            foreach (var comando in comandos)
            {
                _processo.StandardInput.WriteLine(comando);
                Tela = LeTela();
            }
            return Tela;
        }

        string LeTela()
        {
            var tela = new StringBuilder();
            string linha;
            // Stops at the first empty line, the end of one screen, or at end of stream when the
            // app has exited; in that case the lines read so far are returned.
            while ((linha = _processo.StandardOutput.ReadLine()) != null && linha.Length > 0)
                tela.AppendLine(linha);
            return tela.ToString();
        }

        public void Dispose()
        {
            // Closing stdin gives the app end of input. A process still running after 20 seconds
            // is killed.
            _processo.StandardInput.Close();
            if (!_processo.WaitForExit(20000))
                _processo.Kill();
        }

        static string Raiz()
        {
            var pasta = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the output folder to the folder holding Brivevio.slnx, the repository
            // root under which the app's bin folder is looked up.
            while (!File.Exists(Path.Combine(pasta.FullName, "Brivevio.slnx")))
                pasta = pasta.Parent;
            return pasta.FullName;
        }
    }

    /// <summary>
    /// A fresh portal stand-in and a fresh HOME for each test.
    /// </summary>
    public abstract class ComPortal : IDisposable
    {
        /// <summary>
        /// The GUID makes every test's HOME a new, empty folder. Field initializers run before the
        /// constructor body, which creates the folder.
        /// </summary>
        protected readonly string Home = Path.Combine(Path.GetTempPath(), "brivevio-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Binding port 0 lets the OS choose an unused port; the listener is stopped right away so
        /// the portal can bind that port.
        /// </summary>
        protected readonly int Porta = PortaLivre();
        protected PortalServer Portal;

        protected ComPortal()
        {
            Directory.CreateDirectory(Home);
            IniciaPortal();
        }

        protected string UrlService { get { return "http://127.0.0.1:" + Porta + "/gestaoescolar"; } }

        /// <summary>
        /// Each call builds a new server from portal.json, so accounts, chat counts and sessions
        /// start as the file gives them.
        /// </summary>
        protected void IniciaPortal()
        {
            Portal = new PortalServer(Path.Combine(AppContext.BaseDirectory, "portal.json"), Porta);
            Portal.Start();
        }

        protected Aparelho Abre(params string[] extras)
        {
            return new Aparelho(Home, UrlService, extras);
        }

        /// <summary>
        /// Signs an account in from the login screen and closes the app; on another HOME when
        /// one is given.
        /// </summary>
        protected string Entra(int tipo, string usuario, string senha, string home = null)
        {
            // The app is closed when the using block ends, after the screen that followed tapping
            // Entrar has been read. A different home signs in on a second device with its own
            // saved data.
            using (var aparelho = new Aparelho(home ?? Home, UrlService))
                return aparelho.Comando("pick drpTipoAcesso " + tipo, "type txtUsuario " + usuario, "type txtSenha " + senha, "tap Entrar");
        }

        internal static int PortaLivre()
        {
            var escuta = new TcpListener(IPAddress.Loopback, 0);
            escuta.Start();
            int porta = ((IPEndPoint)escuta.LocalEndpoint).Port;
            escuta.Stop();
            return porta;
        }

        public void Dispose()
        {
            Portal.Dispose();
            // An IOException while deleting, such as a file still held open, is ignored so that
            // cleanup does not fail the test.
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
