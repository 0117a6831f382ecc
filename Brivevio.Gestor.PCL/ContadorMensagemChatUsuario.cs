using System.Threading.Tasks;
using Brivevio.Gestor.PCL.Interfaces;
using Brivevio.Gestor.ServiceHelper;
using Xamarin.Forms;

namespace Brivevio.Gestor.PCL
{
    /// <summary>
    /// Quantidade de mensagens não lidas no chat de um usuário.
    /// </summary>
    public class ContadorMensagemChatUsuario
    {
        private Usuario _usuario;

        public ContadorMensagemChatUsuario(Usuario usuario)
        {
            _usuario = usuario;
            RetornoOriginal = usuario.QtdMensagemChat;
        }

        /// <summary>
        /// Resposta do portal: um número, ou NAO_USA; antes dela, a quantidade vinda do login.
        /// </summary>
        public string RetornoOriginal { get; private set; }

        public async Task Inicializa()
        {
            var retorno = await HttpRequestHelper.getWebString(Helpers.GetQtdMensagemChatPorUsuario(_usuario));
            RetornoOriginal = retorno.Trim();
        }

        /// <summary>
        /// Mostra a quantidade no ícone do aplicativo; 0 quando não é um número.
        /// </summary>
        public void AtualizaBadge(string qtd)
        {
            int quantidade;
            if (!int.TryParse(qtd, out quantidade))
                quantidade = 0;

            DependencyService.Get<IBadge>().AtualizaBadge(quantidade);
        }
    }
}
