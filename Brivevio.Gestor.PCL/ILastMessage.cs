/*
 * Contract to clear, store and read message text, either unkeyed or by string key.
 */
namespace Brivevio.Gestor.PCL
{
    public interface ILastMessage
    {
        void Clear();

        void Create(string texto);
        string GetString();

        void Create(string key, string value);
        string GetString(string key);
    }
}
