/*
 * Empty base type that limits the context and repositories to model entities.
 */
namespace Intel.OBRORIO.LocalData.Model
{
    public abstract class baseEntity
    {
    }
}
