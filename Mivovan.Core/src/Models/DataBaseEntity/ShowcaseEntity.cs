/*
 * Stores one showcase item as an SQLite row with text fields such as Preview, Full, Title and
 * HeadImage. It uses the same state pattern as CatalogsEntity: the persisted ShowcaseState in
 * CatalogState drives the [Ignore] flags IsBought and IsGet and raises change notifications for
 * both.
 */
using Mivovan.Core.Services.DataBase.@interface;
using SQLite;

namespace Mivovan.Core.Models.DataBaseEntity
{
    public class ShowcaseEntity : BaseModel, IEntity
    {
        /// <summary>
        /// This backing field holds a ShowcaseState even though its name and the public property
        /// name say catalog.
        /// </summary>
        private ShowcaseState _catalogState;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Exists { get; set; }
        public string Preview { get; set; }
        public string Full { get; set; }
        public string Authors { get; set; }
        public string Title { get; set; }
        public string PublisherName { get; set; }
        public string Nomenklatura { get; set; }
        public string HeadImage { get; set; }

        public ShowcaseState CatalogState
        {
            get => _catalogState;
            set
            {
                _catalogState = value;
                // Availible clears both flags, Got sets only IsGet and Bought sets only IsBought.
                // An unlisted value leaves the flags as they were, yet both notifications below
                // still fire.
                switch (value)
                {
                    case ShowcaseState.Availible:
                        IsBought = false;
                        IsGet = false;
                        break;
                    case ShowcaseState.Got:
                        IsBought = false;
                        IsGet = true;
                        break;
                    case ShowcaseState.Bought:
                        IsBought = true;
                        IsGet = false;
                        break;
                }

                OnPropertyChanged(nameof(IsBought));
                OnPropertyChanged(nameof(IsGet));
            }
        }

        /// <summary>
        /// This flag is derived and not stored. Writing it directly raises no notification, and the
        /// value does not survive a reload from the table.
        /// </summary>
        [Ignore]
        public bool IsBought { get; set; }

        [Ignore]
        public bool IsGet { get; set; }
    }

    /// <summary>
    /// The explicit values 0, 1 and 2 keep stored rows meaning the same state if the members are
    /// reordered.
    /// </summary>
    public enum ShowcaseState
    {
        Availible = 0,
        Got = 1,
        Bought = 2
    }
}
