/*
 * Contract exposing one parameterless Clear operation for implementers to supply.
 */
namespace Brivevio.Gestor.PCL.Interfaces
{
    public interface IClearCookies
    {
        void Clear();
    }
}
