/*
 * Login kind: Nenhum (-1), Professor (0) or Aluno (1), with explicit integer values.
 */
namespace Brivevio.Gestor.PCL
{
    public enum TipoLogin
    {
        Nenhum = -1,
        Professor = 0,
        Aluno = 1
    }
}
