using Microsoft.Practices.Prism.Events;

namespace Intel.OBRORIO.Infrastructure
{
    /// <summary>True on login or user switch, false on logout.</summary>
    public class LoggedInChangedEvent : CompositePresentationEvent<bool>
    {
    }

    public class EulaAcceptedEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>Published by a module once its registrations are done.</summary>
    public class ModuleLoadedEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>The id of the item whose download is to be deleted.</summary>
    public class DeleteDownloadEvent : CompositePresentationEvent<long>
    {
    }

    /// <summary>The id of the item whose details are to be shown.</summary>
    public class MoreInformationEvent : CompositePresentationEvent<long>
    {
    }

    /// <summary>True while an item downloads.</summary>
    public class DownloadingEvent : CompositePresentationEvent<bool>
    {
    }

    public class CloseDetailDialogEvent : CompositePresentationEvent<CloseDetailDialogEvent>
    {
    }
}
