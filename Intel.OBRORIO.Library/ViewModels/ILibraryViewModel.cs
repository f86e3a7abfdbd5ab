using Intel.OBRORIO.Infrastructure;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Intel.OBRORIO.Library.ViewModels
{
    public interface ILibraryViewModel : IViewModel
    {
        /// <summary>Raised to ask the user to confirm a delete.</summary>
        IInteractionRequest ConfirmationInteractionRequest { get; }
    }

    public interface IContentViewModel : IViewModel
    {
        string ContentSource { get; set; }
    }
}
