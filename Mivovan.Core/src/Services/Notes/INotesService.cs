/*
 * Notes for the book named by CurrentBookUdid: add, update, remove and load. List changes and page
 * jumps come back through events.
 */
using Mivovan.Core.Models;
using Mivovan.Core.Services.Helper;
using System.Collections.Generic;

namespace Mivovan.Core.Services.Notes
{
    public interface INotesService
    {
        string CurrentBookUdid { get; set; }

        event System.EventHandler<List<NoteLocal>> NotesListChanged;
        event System.EventHandler<int> GotToPaperPage;

        int PageNumber { get; set; }


        /// <summary>
        /// comment defaults to an empty string, not null.
        /// </summary>
        void AddNote(string cfi, string text, string comment = "");
        void RemoveNote(NoteLocal note);
        void UpdateNote(NoteLocal note);
        void LoadNotes();
        void ChangePageNumber(int number);
        void GoToNote(int pageNum);
    }
}
