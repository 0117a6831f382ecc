/*
 * Plain data holder with nine public read-write string properties and one boolean, and no
 * validation or behaviour of its own.
 */
using System;

namespace Brivevio.Gestor.Info.Escola
{
    public class DadosDaEscola
    {
        /// <summary>
        /// The empty constructor sets nothing, so every string stays null and TemLicensaPush stays
        /// false until a caller assigns them.
        /// </summary>
        public DadosDaEscola()
        { }
        public String Nome { get; set; }
        public String Endereco { get; set; }
        public String UrlService { get; set; }
        public String Thema { get; set; }
        public String NomeLogo { get; set; }
        public String URLHomePage { get; set; }
        public String Plataforma { get; set; }
        public String TextoDescritivo { get; set; }
        public Boolean TemLicensaPush { get; set; }
        public String NomeBancoDados { get; set; }
    }
}
