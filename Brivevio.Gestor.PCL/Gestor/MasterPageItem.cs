namespace Gestor
{
    using System;
    using Brivevio.Gestor.PCL;
    
    public class MasterPageItem
    {
        public string Title { get; set; }

        public byte[] IconSource { get; set; }

        /// <summary>
        /// Nothing sets or reads this member.
        /// </summary>
        public Type TargetType { get; set; }

        public Usuario UsuariosLogado { get; set; }
    }
}
