using System;

namespace Brivevio.Gestor.ServiceHelper
{
    /// <summary>
    /// One notification of the portal, read from the list under the root Notificacoes.
    /// </summary>
    public class Notificacao
    {
        public String Titulo { get; set; }
        public String Mensagem { get; set; }
        public DateTime DataHora { get; set; }
        public String URL { get; set; }
    }
}
