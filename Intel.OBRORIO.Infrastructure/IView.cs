namespace Intel.OBRORIO.Infrastructure
{
    /// <summary>A view, whose view model is its DataContext.</summary>
    public interface IView
    {
        IViewModel ViewModel { get; set; }
    }

    public interface IViewModel
    {
    }

    /// <summary>A view model that changes what it offers once the client has reached end of life.</summary>
    public interface IEOLAwareModel
    {
        bool IsEOL { get; set; }
        bool NotEOL { get; }
    }
}
