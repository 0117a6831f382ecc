/*
 * Carries the Usuario whose account was deleted to event handlers.
 */
using System;


namespace Brivevio.Gestor.PCL
{

    public class DeletaContaEventArgs : EventArgs
    {
        public Usuario UsuarioDeletado { get; set; }
    }
}
