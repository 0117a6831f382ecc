// Stand-in for the school's portal, written from the app's calls: a loopback HTTP server under
// /gestaoescolar whose accounts and notifications come from a data file (portal.json). It answers
// the login XML, device (un)registration, notifications and the chat count, and serves the pages
// that the app's web views open, with a session cookie. Sessions and counts live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;

namespace Portal
{
    public class Conta
    {
        public string Login { get; set; }
        public string Senha { get; set; }
        public string Nome { get; set; }
        public int? Chat { get; set; }
        public bool Responsavel { get; set; }
        public string Foto { get; set; }
        public List<Aviso> Notificacoes { get; set; } = new List<Aviso>();
        public HashSet<string> Tokens { get; } = new HashSet<string>();
    }

    public class Aviso
    {
        public string Titulo { get; set; }
        public string Mensagem { get; set; }
        public DateTime DataHora { get; set; }
        public string Pagina { get; set; }
    }

    public class Dados
    {
        public List<Conta> Alunos { get; set; } = new List<Conta>();
        public List<Conta> Colaboradores { get; set; } = new List<Conta>();
    }

    public class PortalServer : IDisposable
    {
        const string Base = "/gestaoescolar";
        const string Cookie = "SESSAO";

        readonly Dados _dados;
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Conta> _sessoes = new Dictionary<string, Conta>();
        readonly int _porta;

        public PortalServer(string arquivoDados, int porta)
        {
            _dados = JsonSerializer.Deserialize<Dados>(File.ReadAllText(arquivoDados), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            _porta = porta;
            _listener.Prefixes.Add("http://127.0.0.1:" + porta + Base + "/");
        }

        public string UrlService { get { return "http://127.0.0.1:" + _porta + Base; } }

        public IEnumerable<Conta> Contas { get { return _dados.Alunos.Concat(_dados.Colaboradores); } }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext contexto;
                    try { contexto = _listener.GetContext(); }
                    catch (Exception) { return; }
                    lock (_sessoes) Atende(contexto);
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        static Conta Procura(List<Conta> contas, string login, string senhaSha1)
        {
            var conta = contas.FirstOrDefault(c => string.Equals(c.Login, login, StringComparison.OrdinalIgnoreCase));
            return conta != null && senhaSha1 != null && EasyEncryption.SHA.ComputeSHA1Hash(conta.Senha) == senhaSha1.ToLowerInvariant() ? conta : null;
        }

        void Atende(HttpListenerContext contexto)
        {
            var pedido = contexto.Request;
            var resposta = contexto.Response;
            var q = pedido.QueryString;
            string caminho = pedido.Url.AbsolutePath.Substring(Base.Length);
            int status = 200;
            string tipo = "text/html";
            string corpo;

            var cookie = pedido.Cookies[Cookie];
            Conta logada;
            if (cookie == null || !_sessoes.TryGetValue(cookie.Value, out logada))
                logada = null;

            if (caminho == "/login/aluno.ge" || caminho == "/login/colaborador.ge")
            {
                bool aluno = caminho == "/login/aluno.ge";
                var conta = Procura(aluno ? _dados.Alunos : _dados.Colaboradores, q[aluno ? "ra" : "usuario"], q["senha"]);
                tipo = "text/plain";
                if (q["action"] == "loginXML")
                {
                    tipo = "text/xml";
                    corpo = LoginXml(conta);
                }
                else if (conta == null)
                {
                    status = 403;
                    corpo = "Acesso negado";
                }
                else
                {
                    switch (q["action"])
                    {
                        case "registerMobile":
                            conta.Tokens.Add(q["token"]);
                            corpo = "OK";
                            break;
                        case "unregisterMobile":
                            conta.Tokens.Remove(q["token"]);
                            corpo = "OK";
                            break;
                        case "listNotificacoes":
                            tipo = "text/xml";
                            corpo = new XElement("Notificacoes", conta.Notificacoes.Select(n => new XElement("Notificacao",
                                new XElement("Titulo", n.Titulo),
                                new XElement("Mensagem", n.Mensagem),
                                new XElement("DataHora", n.DataHora.ToString("s")),
                                new XElement("URL", string.IsNullOrEmpty(n.Pagina) ? "" : UrlService + n.Pagina)))).ToString();
                            break;
                        case "countMensagensChat":
                            corpo = conta.Chat == null ? "NAO_USA" : conta.Chat.ToString();
                            break;
                        default:
                            status = 400;
                            corpo = "Ação desconhecida";
                            break;
                    }
                }
            }
            else if (caminho == "/login/logoff.ge")
            {
                if (cookie != null)
                    _sessoes.Remove(cookie.Value);
                resposta.AppendHeader("Set-Cookie", Cookie + "=; Path=" + Base + "; Max-Age=0");
                resposta.Redirect(q["url"] ?? UrlService + "/admin");
                status = 302;
                corpo = "";
            }
            else if (caminho == "/aluno/loginAuto.faces" || caminho == "/admin" || caminho == "/admin/chat")
            {
                bool aluno = caminho == "/aluno/loginAuto.faces";
                var conta = Procura(aluno ? _dados.Alunos : _dados.Colaboradores, q[aluno ? "ra" : "usuario"], q["senhaCodificada"]);
                if (conta == null)
                {
                    corpo = Pagina("login", "Entrar no portal", "<p>Usuário ou senha inválidos.</p>");
                }
                else
                {
                    string sessao = Guid.NewGuid().ToString("N");
                    _sessoes[sessao] = conta;
                    resposta.AppendHeader("Set-Cookie", Cookie + "=" + sessao + "; Path=" + Base);
                    if (caminho == "/admin/chat" || q["destino"] == "chat")
                    {
                        // Opening the chat reads its messages.
                        if (conta.Chat != null)
                            conta.Chat = 0;
                        corpo = Pagina("chat", "Mensagens", "<p>Conversas de " + WebUtility.HtmlEncode(conta.Nome) + ".</p>");
                    }
                    else
                    {
                        string restrita = aluno ? "/aluno/boletim.faces" : "/admin/diario.faces";
                        corpo = Pagina("home", "Portal", "<p>Bem-vindo, " + WebUtility.HtmlEncode(conta.Nome) + "!</p>"
                            + "<a href=\"" + Base + restrita + "\">" + (aluno ? "Boletim" : "Diário de classe") + "</a>"
                            + "<a href=\"" + Base + "/download?arquivo=calendario.pdf&amp;downloadDevice=downloadDevice\">Baixar calendário</a>");
                    }
                }
            }
            else if (caminho == "/aluno/boletim.faces" || caminho == "/admin/diario.faces")
            {
                corpo = logada == null
                    ? Pagina("expirada", "Sessão expirada", "<p>Entre novamente.</p>")
                    : Pagina("restrita", caminho.StartsWith("/aluno") ? "Boletim" : "Diário de classe", "<p>" + WebUtility.HtmlEncode(logada.Nome) + "</p>");
            }
            else if (caminho == "/faces/aluno/cadastrarSenha.xhtml")
            {
                corpo = Pagina("cadastrarSenha", "Recuperar senha", "<form><p>Informe seu e-mail para receber uma nova senha.</p><input name=\"email\"></form>");
            }
            else if (caminho == "/download")
            {
                tipo = "application/octet-stream";
                corpo = "Arquivo " + q["arquivo"];
            }
            else
            {
                var aviso = Contas.SelectMany(c => c.Notificacoes).FirstOrDefault(n => n.Pagina == caminho && caminho.Length > 0);
                if (aviso != null)
                {
                    corpo = Pagina("aviso", aviso.Titulo, "<p>" + WebUtility.HtmlEncode(aviso.Mensagem) + "</p>");
                }
                else
                {
                    status = 404;
                    corpo = Pagina("errorpage", "Página não encontrada", "");
                }
            }

            Console.WriteLine(pedido.HttpMethod + " " + pedido.Url.PathAndQuery + " -> " + status);
            var bytes = Encoding.UTF8.GetBytes(corpo);
            resposta.StatusCode = status;
            resposta.ContentType = tipo + "; charset=utf-8";
            resposta.ContentLength64 = bytes.Length;
            resposta.OutputStream.Write(bytes, 0, bytes.Length);
            resposta.Close();
        }

        static string LoginXml(Conta conta)
        {
            if (conta == null)
                return new XElement("login",
                    new XElement("authenticated", "false"),
                    new XElement("errorMessage", "Usuário ou senha inválidos")).ToString();
            var xml = new XElement("login",
                new XElement("authenticated", "true"),
                new XElement("completeName", conta.Nome),
                new XElement("qtdMensagemChat", conta.Chat == null ? "NAO_USA" : conta.Chat.ToString()),
                new XElement("responsavel", conta.Responsavel ? "true" : "false"));
            if (!string.IsNullOrEmpty(conta.Foto))
                xml.Add(new XElement("foto", conta.Foto));
            return xml.ToString();
        }

        static string Pagina(string marca, string titulo, string corpo)
        {
            return "<html><head><meta name=\"brivevio_pagina\" content=\"" + marca + "\"><title>" + WebUtility.HtmlEncode(titulo)
                + "</title></head><body><h1>" + WebUtility.HtmlEncode(titulo) + "</h1>" + corpo + "</body></html>";
        }
    }
}
