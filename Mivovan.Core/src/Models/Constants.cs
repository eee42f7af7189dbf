/*
 * Enumerations for list, shop and book states, link kinds and URL schemes, shared across the core
 * models.
 */
namespace Mivovan.Core.Models
{
    public enum ListMode
    {
        Normal, Edit
    }

    public enum ShopStatus
    {
        Free, AvailableToBuy, BuyingProgress, Bought, Error, NotAvailable, InCart
    }

    public enum BookStatus
    {
        NotReady, Downloading, Pause, WaitingForDownload, Error, ReadyForOpen, WaitingForServerResponse, Update,
        // Shown by the Android action icon; no other state means archived.
        Archived
    }
        
    /// <summary>
    /// The first seven names carry the same values as in BookStatus, but value 7 here is
    /// NotAvailable while in BookStatus it is Update, so an integer cast between them turns Update
    /// into NotAvailable.
    /// </summary>
    public enum BookViewModelState
    {
        NotReady, Downloading, Pause, WaitingForDownload, Error, ReadyForOpen, WaitingForServerResponse, NotAvailable
    }

    public enum LinkType
    {
        Absolute, Relative
    }

    public enum SchemeTypes
    {
        Http, Https
    }
}
