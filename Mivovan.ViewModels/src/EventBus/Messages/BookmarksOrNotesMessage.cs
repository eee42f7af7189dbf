/*
 * Event bus message pairing a BookmarksOrNotesType and a BookmarksOrNotesMethod with a text
 * string.
 */
using System;

namespace Mivovan.ViewModels.EventBus.Messages
{
    public class BookmarksOrNotesMessage
    {
        public BookmarksOrNotesType Type { get; set; }
        public BookmarksOrNotesMethod Method { get; set; }
        public string Message { get; set; }
    }
}
