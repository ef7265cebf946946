/*
 * Five invalidation reasons numbered 1 to 5; the default value 0 names none of them.
 */
namespace Entities._Enum
{
    public enum InvalidadoEnum
    {
        Duplicado = 1,
        DentroDoTempoOp = 2,
        PosicionadoEmDiaNaoContratado = 3,
        PosicionadoEmHorarioNaoContratado = 4,
        ComAtraso = 5
    }
}
