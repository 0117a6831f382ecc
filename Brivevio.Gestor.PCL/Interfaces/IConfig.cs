/*
 * Contract exposing a read-only DiretorioDb string for implementers to supply.
 */
namespace Brivevio.Gestor.PCL.Interfaces
{
    public interface IConfig
    {
        string DiretorioDb { get; }
    }
}
