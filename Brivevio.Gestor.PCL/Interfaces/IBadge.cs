namespace Brivevio.Gestor.PCL.Interfaces
{
    /// <summary>
    /// Platform hook showing a count on the launcher icon.
    /// </summary>
    public interface IBadge
    {
        void AtualizaBadge(int quantidade);
    }
}
