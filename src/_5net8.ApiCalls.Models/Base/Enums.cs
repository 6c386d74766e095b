/*
 * Enums with explicit values. Neither enum has a 0 member, so default values name no member.
 */
namespace _5net8.ApiCalls.Models.Base
{
    public enum ESourceOrder
    {
        Franchising = 12
    }

    public enum EStateOrder
    {
        Confirmada = 2,
        Concluida = 3,
        Entregue = 4
    }
}
