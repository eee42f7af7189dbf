/*
 * Stores one catalog book as an SQLite row: bibliographic text fields, URLs, tokens, version
 * numbers, download progress and access state. CatalogState is the persisted access state, and its
 * setter derives the IsBought and IsGet flags. Those flags are marked [Ignore], so they never
 * reach the table and exist only as values recomputed whenever CatalogState is assigned. Change
 * notifications come from the inherited OnPropertyChanged, so anything bound to the flags sees
 * them update when the state is set.
 */
using System;
using Mivovan.Core.Services.DataBase.@interface;
using SQLite;

namespace Mivovan.Core.Models.DataBaseEntity
{
    public class CatalogsEntity : BaseModel, IEntity
    {
        /// <summary>
        /// Backing field that keeps the raw state, so the getter returns exactly what was last
        /// assigned, even a value the switch does not handle.
        /// </summary>
        private CatalogState _catalogState;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string CatalogId { get; set; }
        public string SourceMotionId { get; set; }
        public string Title { get; set; }
        public string UMK { get; set; }
        public string Subject { get; set; }
        public string Grade { get; set; }
        public string Authors { get; set; }
        public string Units { get; set; }
        public string Year { get; set; }
        public string ExternalRiderId { get; set; }
        public string ISBN { get; set; }
        public string VCP { get; set; }
        public string PageCol { get; set; }
        public string UDK { get; set; }
        public string BBK { get; set; }
        public string FederalList { get; set; }
        public string BookToken { get; set; }
        public string OnlineReadingUrl { get; set; }
        public string Format { get; set; }
        public string Description { get; set; }
        public string Publisher { get; set; }
        public string Access { get; set; }
        public string Cover { get; set; }
        public string Thumb { get; set; }
        public string Uri { get; set; }
        public string DownloadUrl { get; set; }
        public string DownloadingUrl { get; set; }
        public string Udid { get; set; }
        public string UserId { get; set; }
        public string State { get; set; }

        /// <summary>
        /// Assigning Availible clears both flags, Got sets only IsGet and Bought sets only
        /// IsBought, so after any listed value the two flags are never both true.
        /// </summary>
        public CatalogState CatalogState
        {
            get => _catalogState;
            set
            {
                _catalogState = value;
                // There is no default branch: a value outside 0–2, such as (CatalogState)5, is
                // still stored, but both flags keep their previous values.
                switch (value)
                {
                    case CatalogState.Availible:
                        IsBought = false;
                        IsGet = false;
                        break;
                    case CatalogState.Got:
                        IsBought = false;
                        IsGet = true;
                        break;
                    case CatalogState.Bought:
                        IsBought = true;
                        IsGet = false;
                        break;
                }

                // Both notifications are raised on every assignment, even when the state is
                // unchanged, and none is raised for CatalogState itself.
                OnPropertyChanged(nameof(IsBought));
                OnPropertyChanged(nameof(IsGet));
            }
        }

        /// <summary>
        /// This is not a column and is rebuilt from CatalogState. Setting it directly changes
        /// neither CatalogState nor the stored row and raises no notification.
        /// </summary>
        [Ignore]
        public bool IsBought { get; set; }

        [Ignore]
        public bool IsGet { get; set; }

        public string ServerBookState { get; set; }
        public double LocalVersion { get; set; }
        public double DownloadingVersion { get; set; }
        public double ServerVersion { get; set; }
        public double Progress { get; set; }
        public string ExpireAt { get; set; }
        public bool ToolbarDisabled { get; set; }
        public int Size { get; set; }
        public string Slug { get; set; }
    }

    /// <summary>
    /// The explicit values 0, 1 and 2 let stored integers keep their meaning even if the members
    /// are reordered.
    /// </summary>
    public enum CatalogState
    {
        Availible = 0,
        Got = 1,
        Bought = 2
    }
}
