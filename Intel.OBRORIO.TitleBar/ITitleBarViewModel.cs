using Intel.OBRORIO.Infrastructure;

namespace Intel.OBRORIO.TitleBar
{
    /// <summary>
    /// Marker type with no members, so the container can resolve the TitleBar's view model.
    /// </summary>
    public interface ITitleBarViewModel : IViewModel
    {
    }
}
