/*
 * Holds the login reply deserialized from XML; the lowercase property names match the element
 * names in that reply.
 */
using System;
namespace Brivevio.Gestor.PCL
{
    public class login
    {

        public bool authenticated { get; set; }
        public String errorMessage { get; set; }
        public String completeName { get; set; }
        public String qtdMensagemChat { get; set; }
        public Boolean responsavel { get; set; }
        public byte[] foto { get; set; }
        public string Matricula { get; set; }
    }
}
