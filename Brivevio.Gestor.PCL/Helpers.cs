/*
 * Holds app-wide static state and builds the school service's request URLs. Escola must be
 * assigned first, because every URL builder starts from Escola.UrlService and several also read
 * Escola.Plataforma. Each builder picks the student or staff path and key from usuario.Tipo,
 * URL-encodes the login and sends the password only as the output of SHA.ComputeSHA1Hash. The
 * registration and notice URLs also carry TOKEN. The two deserializers turn the service's XML
 * replies into a login object or a list of notices.
 */
using EasyEncryption;
using System;
using System.IO;
using System.Net;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using Brivevio.Gestor.PCL.Paginas;
using Brivevio.Gestor.ServiceHelper;
using Brivevio.Gestor.Info.Escola;
namespace Brivevio.Gestor.PCL
{
    public static class Helpers
    {
        public static String URL_ABRIR_PUSH { get; set; }

        public static DadosDaEscola Escola;

        public static Usuario UsuarioLogado;

        /// <summary>
        /// Device token sent URL-encoded as the token parameter by the registration, unregistration
        /// and notice URLs.
        /// </summary>
        public static string TOKEN = "";

        public static bool MENSAGEM_FORCA_LOGIN = false;

        public static Brivevio.Gestor.PCL.Paginas.HomePage HOME_PAGE;

        /// <summary>
        /// Checks inputs in a fixed order (user, then password, then access type) and throws an
        /// Exception whose message is shown in Portuguese. Example: Aluno with user "ab c" gives
        /// UrlService +
        /// "/login/aluno.ge?action=loginXML&amp;ra=ab+c&amp;senha=&lt;hash&gt;&amp;app=1&amp;foto=1".
        /// </summary>
        public static string getLoginUrl(TipoLogin tipoAcesso,string user, string pass)
        {
            if (String.IsNullOrEmpty(user))
                throw new Exception("Preencha o Usuário/RM");

            if (String.IsNullOrEmpty(pass))
                throw new Exception("Preencha a senha");
            if (tipoAcesso == TipoLogin.Nenhum)
                throw new Exception("Selecione o tipo de acesso: aluno ou professor");

            // Any type other than Aluno, which after the check above means a staff login, uses the
            // colaborador path with the "usuario" key.
            var tipoUrl = tipoAcesso == TipoLogin.Aluno ? "aluno.ge" : "colaborador.ge";
            var tipoLogin = tipoAcesso == TipoLogin.Aluno ? "ra" : "usuario";


            var senha = SHA.ComputeSHA1Hash(pass);
            var parametros = String.Format("/login/{0}?action=loginXML&{1}={2}&senha={3}&app=1&foto=1", tipoUrl, tipoLogin, WebUtility.UrlEncode(user), senha);
            return Escola.UrlService + parametros;

        }
        public static string getLogoffUrl()
        {

            return Escola.UrlService + "/login/logoff.ge";


        }
        public static string getHomeUrl(Usuario usuario)
        {
            if (usuario == null)
                throw new Exception("Você esta tentando entrar com um usuário inválido.");

            // Here TipoLogin.Nenhum is not rejected, so it falls into the staff branch along with
            // every other non-student type.
            var tipoUrl = usuario.Tipo == TipoLogin.Aluno ? "/aluno/loginAuto.faces?" : "/admin?";
            var tipoLogin = usuario.Tipo == TipoLogin.Aluno ? "ra" : "usuario";

            var senha = SHA.ComputeSHA1Hash(usuario.Senha);
            // The path already ends in "?", so the format appends the query directly, for example
            // "/admin?usuario=x&senhaCodificada=<hash>&app=1".
            var parametros = String.Format(tipoUrl + "{0}={1}&senhaCodificada={2}&app=1", tipoLogin, WebUtility.UrlEncode(usuario.Login), senha);
            return Escola.UrlService + parametros;

        }
        public static string getChatUrl(Usuario usuario)
        {
            if (usuario == null)
                throw new Exception("Você esta tentando entrar com um usuário inválido.");


            var tipoUrl = usuario.Tipo == TipoLogin.Aluno ? "/aluno/loginAuto.faces?" : "/admin/chat?";

            var tipoLogin = usuario.Tipo == TipoLogin.Aluno ? "ra" : "usuario";

            var senha = SHA.ComputeSHA1Hash(usuario.Senha);
            // Students reach the chat through loginAuto with destino=chat; staff use the
            // /admin/chat path, so their destino is left empty, giving "...&destino=&app=1".
            var tipoChat = usuario.Tipo == TipoLogin.Aluno ? "chat" : "";
            var parametros = String.Format(tipoUrl + "{0}={1}&senhaCodificada={2}&destino={3}&app=1", tipoLogin, WebUtility.UrlEncode(usuario.Login), senha, tipoChat);
            return Escola.UrlService + parametros;
        }

        /// <summary>
        /// Unlike the login and home builders, this one does not check usuario for null, so a null
        /// user fails on usuario.Tipo.
        /// </summary>
        public static string getUrlRegistration(Usuario usuario)
        {
            var tipoUrl = usuario.Tipo == TipoLogin.Aluno ? "/aluno.ge" : "/colaborador.ge";
            var tipoLogin = usuario.Tipo == TipoLogin.Aluno ? "ra" : "usuario";

            var senha = SHA.ComputeSHA1Hash(usuario.Senha);
            var deviceid = WebUtility.UrlEncode(TOKEN);
            var parametros = String.Format("/login" + tipoUrl + "?action=registerMobile&{0}={1}&senha={2}&token={3}&plataforma={4}", tipoLogin, WebUtility.UrlEncode(usuario.Login), senha, deviceid, Escola.Plataforma);
            return Escola.UrlService + parametros;
        }
		
		   /// <summary>
		   /// Same shape as the registration URL; only the action changes to listNotificacoes.
		   /// </summary>
		   public static string getUrlAvisos(Usuario usuario)
        {
            var tipoUrl = usuario.Tipo == TipoLogin.Aluno ? "/aluno.ge" : "/colaborador.ge";
            var tipoLogin = usuario.Tipo == TipoLogin.Aluno ? "ra" : "usuario";

            var senha = SHA.ComputeSHA1Hash(usuario.Senha);
            var deviceid = WebUtility.UrlEncode(TOKEN);
            var parametros = String.Format("/login" + tipoUrl + "?action=listNotificacoes&{0}={1}&senha={2}&token={3}&plataforma={4}", tipoLogin, WebUtility.UrlEncode(usuario.Login), senha, deviceid, Escola.Plataforma);
            return Escola.UrlService + parametros;
        }

        public static string getUrlUnRegistration(Usuario usuario)
        {
            var tipoUrl = usuario.Tipo == TipoLogin.Aluno ? "/aluno.ge" : "/colaborador.ge";
            var tipoLogin = usuario.Tipo == TipoLogin.Aluno ? "ra" : "usuario";

            var senha = SHA.ComputeSHA1Hash(usuario.Senha);
            var deviceid = WebUtility.UrlEncode(TOKEN);
            var parametros = String.Format("/login" + tipoUrl + "?action=unregisterMobile&{0}={1}&senha={2}&token={3}&plataforma={4}", tipoLogin, WebUtility.UrlEncode(usuario.Login), senha, deviceid, Escola.Plataforma);
            return Escola.UrlService + parametros;
        }


        /// <summary>
        /// The XML root and element names must match the lowercase property names of login, because
        /// XmlSerializer maps them by default.
        /// </summary>
        public static login xmlDeserializer_Login(string xml)
        {

            try
            {

                using (StringReader txtReader = new StringReader(xml))
                {
                    var xs = new XmlSerializer(typeof(login));
                    return (login)xs.Deserialize(txtReader);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        public static List<Notificacao> xmlDeserializer_Avisos(string xml)
        {

            try
            {
                // Without this override, XmlSerializer would expect the list's default root
                // element "ArrayOfNotificacao"; this makes it read the items under a
                // "Notificacoes" root instead.
                var root = new XmlRootAttribute();
                root.ElementName = "Notificacoes";
                root.IsNullable = true;

                using (StringReader txtReader = new StringReader(xml))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(List<Notificacao>), root);
                    return (List<Notificacao>)xs.Deserialize(txtReader);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }


        /// <summary>
        /// Returns a URL, not a count; the caller has to request it to get the number of chat
        /// messages.
        /// </summary>
        public static string GetQtdMensagemChatPorUsuario(Usuario usuario)
        {
            var tipoUrl = usuario.Tipo == TipoLogin.Aluno ? "/aluno.ge" : "/colaborador.ge";
            var tipoLogin = usuario.Tipo == TipoLogin.Aluno ? "ra" : "usuario";

            var senha = SHA.ComputeSHA1Hash(usuario.Senha);
            var parametros = String.Format("/login" + tipoUrl + "?action=countMensagensChat&{0}={1}&senha={2}", tipoLogin, WebUtility.UrlEncode(usuario.Login), senha);
            return Escola.UrlService + parametros;
        }

    }

}
