/*
 * Keeps the notes list in step with the notes service and turns bus messages and UI commands into
 * note changes. Notes created in the reader arrive as bus messages; the constructor subscribes to
 * them and MessageReceived saves them through the service. The service's NotesListChanged event
 * then delivers the full list, which is sorted and published on the main thread. There are two
 * release paths: UnSubscribe detaches the service event attached by Subscribe, and Unsubscribe
 * drops the bus subscriptions made in the constructor, so both must be called to stop all updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mivovan.Core.Models;
using Mivovan.Core.Services;
using Mivovan.Core.Services.Notes;
using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;
using Mivovan.ViewModels.Helpers;
using Mivovan.ViewModels.Services.ViewModelNavigation;

namespace Mivovan.ViewModels.ItemViewModel
{
    public class NotesViewModel : BaseViewModel, IEventBusSubscriber
    {
        #region private fields

        private readonly IEventBusManager _eventBus;
        private readonly INotesService _notesService;
        private readonly INavigationService _navigationService;
        private readonly IThreadService _threadService;
        /// <summary>
        /// Starts empty and is replaced, not edited, on each list change.
        /// </summary>
        private ObservableCollection<NoteLocal> _items = new ObservableCollection<NoteLocal>();
        private ActionCommand<NoteLocal> _deleteCommand;
        private ActionCommand<NoteLocal> _addCommand;
        private ActionCommand<NoteLocal> _updateCommand;
        private ActionCommand<NoteLocal> _goCommand;
        private ActionCommand<int> _goToPage;
        #endregion
        #region constructor
        /// <summary>
        /// Subscribes to three message types, each of which adds a note. Unsubscribe must release
        /// all three.
        /// </summary>
        public NotesViewModel(IEventBusManager eventBus, INotesService notesService,
            INavigationService navigationService, IThreadService threadService)
        {

            _threadService = threadService;
            _eventBus = eventBus;
            _notesService = notesService;
            _navigationService = navigationService;
            DeleteCommand = new ActionCommand<NoteLocal>(DeleteHandler);
            AddCommand = new ActionCommand<NoteLocal>(AddNotesHandler);
            UpdateCommand = new ActionCommand<NoteLocal>(Edithandler);
            GoCommand = new ActionCommand<NoteLocal>(GoHandler);
            _eventBus.Subscribe<CreatedRangeCfiMessage>(this);
            _eventBus.Subscribe<CreateNotesWithCommentCfi>(this);
            _eventBus.Subscribe<CreateNotesCfi>(this);
        }

        #endregion
        #region API properties


        public ObservableCollection<NoteLocal> Items
        {
            get { return _items; }
            set
            {
                if (Equals(_items, value))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }


        public ActionCommand<NoteLocal> DeleteCommand
        {
            get { return _deleteCommand; }
            private set
            {
                if (Equals(_deleteCommand, value))
                {
                    return;
                }

                _deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        public ActionCommand<NoteLocal> AddCommand
        {
            get { return _addCommand; }
            private set
            {
                if (Equals(_addCommand, value))
                {
                    return;
                }
                _addCommand = value;
                OnPropertyChanged(nameof(AddCommand));
            }
        }

        public ActionCommand<NoteLocal> UpdateCommand
        {
            get { return _updateCommand; }
            private set
            {
                if (Equals(_updateCommand, value))
                {
                    return;
                }

                _updateCommand = value;
                OnPropertyChanged(nameof(UpdateCommand));
            }
        }

        public ActionCommand<NoteLocal> GoCommand
        {
            get { return _goCommand; }
            set
            {
                if (Equals(_goCommand, value))
                {
                    return;
                }

                _goCommand = value;
                OnPropertyChanged(nameof(GoCommand));
            }
        }

        public ActionCommand<int> GoToPage
        {
            get { return _goToPage; }
            set
            {
                if (Equals(_goToPage, value))
                {
                    return;
                }

                _goToPage = value;
                OnPropertyChanged(nameof(GoToPage));
            }
        }

        #endregion
        #region API methods

        public void Subscribe()
        {
            _notesService.NotesListChanged += _notesService_NotesListChanged;
        }

        public void UnSubscribe()
        {
            _notesService.NotesListChanged -= _notesService_NotesListChanged;
        }

        /// <summary>
        /// CreatedRangeCfiMessage is tested first and saved with an empty comment. Any other
        /// CreateNotesCfi is saved with its Text, and with its Comment only when it is a
        /// CreateNotesWithCommentCfi; otherwise, or when that comment is null, the comment is an
        /// empty string.
        /// </summary>
        public void MessageReceived(object message)
        {
            if (message is CreatedRangeCfiMessage)
            {
                GetCfiAction(message as CreatedRangeCfiMessage);
            }
            else if (message is CreateNotesCfi notesCfi)
            {
                _notesService.AddNote(notesCfi.CFI, notesCfi.Text, (notesCfi as CreateNotesWithCommentCfi)?.Comment ?? "");
            }
        }

       

        public void AddNotesHandler(NoteLocal obj)
        {
           // A null Comment is stored as an empty string, matching the bus paths.
           _notesService.AddNote(obj.CFI, obj.Text, obj.Comment ?? "");
        }

        public void DeleteHandler(NoteLocal obj)
        {
            _notesService.RemoveNote(obj);
            // The script clears every highlight on the page, not only the deleted note's.
            _eventBus.Send(new PostScriptMessage
            {
                PostScript = "removeAllHighlights()"
            });
        }

        public void Edithandler(NoteLocal obj)
        {
            // Passes the edited object as it is; Items changes only when NotesListChanged delivers
            // a new list.
            _notesService.UpdateNote(obj);
        }

        #endregion
        #region events

        private void _notesService_NotesListChanged(object sender, List<NoteLocal> items)
        {
            // Sorts in place, newest first: notes with CreatedAt values 1, 3, 2 are listed as 3,
            // 2, 1.
            items?.Sort((x, y) => y.CreatedAt.CompareTo(x.CreatedAt));

            // Replaced as a whole on the main thread so bound lists see one Items change.
            _threadService.InvokeOnMainThread(() =>
            {
                Items = new ObservableCollection<NoteLocal>(items);
            });
        }
      

        private void GoHandler(NoteLocal obj)
        {
            // Tells the service the page first, then drives the page view by script.
            _notesService.GoToNote(obj.PageNumber);
           // Strips the wrapper, so epubcfi(/6/4!/4/2) becomes /6/4!/4/2. Every closing
           // parenthesis is removed, not only the last one.
           var cfi = obj.CFI.Replace("epubcfi(", "").Replace(")", "");
            // The bare CFI is placed in single quotes twice, so the page first highlights the
            // range and then scrolls to it.
            _eventBus.Send(new PostScriptMessage
            {
                PostScript = $"highlightCfi('"+cfi+"'); scrollToCfi('"+cfi+"');"
            });
        }

        #endregion
        #region private methods

        internal void Unsubscribe()
        {
            // Must name the same three message types the constructor subscribes to; a type left
            // out would keep this instance receiving messages of that type and adding notes.
            _eventBus.Unsubscribe<CreatedRangeCfiMessage>(this);
            _eventBus.Unsubscribe<CreateNotesWithCommentCfi>(this);
            _eventBus.Unsubscribe<CreateNotesCfi>(this);
        }

        /// <summary>
        /// No message handler calls this: MessageReceived saves a CreateNotesWithCommentCfi
        /// message, with its comment, in its CreateNotesCfi branch.
        /// </summary>
        private void CreateNoteWithComment(CreateNotesWithCommentCfi cfiMessage)
        {
            if (cfiMessage == null)
            {
                return;
            }
            _notesService.AddNote(cfiMessage.CFI, cfiMessage.Text, cfiMessage.Comment);
        }

        private void GetCfiAction(CreatedRangeCfiMessage cfiMessage)
        {
            // Returns quietly on null, so a missing message adds nothing.
            if (cfiMessage == null)
            {
                return;
            }
            // Range selections are always saved with an empty comment.
            _notesService.AddNote(cfiMessage.CFI, cfiMessage.Text, "");
        }

        #endregion
    }
}
