// Stands in for the publisher's backend storage: the data folder it ships with (users, books and
// their HTML pages, demo and showcase flags, activation codes, certificates, shop products, setup
// keys) and what the app changes during one run (bag, bookmarks, notes, cart, activations), kept
// in memory. Program.cs holds the HTTP side.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Mivovan.Stubs.Server
{
    public class UserData
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
        public string CityName { get; set; }
        public string Birthday { get; set; }
        public string Gender { get; set; }
        public string Role { get; set; }
        public string AvatarUrl { get; set; }
        /// <summary>The authorization code the sign-in page hands back for this user.</summary>
        public string AuthCode { get; set; }
        /// <summary>The access token issued for that code; the only token accepted for this user.</summary>
        public string Token { get; set; }
        public int Certificates { get; set; }
        /// <summary>Ids of the books in the user's bag; grows with activations, certificates and purchases.</summary>
        public List<string> Books { get; set; } = new List<string>();
    }

    public class CategoryData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string ExternalId { get; set; }
        public string Slug { get; set; }
        public string ContentType { get; set; }
    }

    public class BookData
    {
        public string Id { get; set; }
        public string CatalogId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Nomenklatura { get; set; }
        public List<string> AuthorIds { get; set; } = new List<string>();
        public List<string> UnitIds { get; set; } = new List<string>();
        public string SubjectId { get; set; }
        public string PublisherId { get; set; }
        public CategoryData Category { get; set; }
        public double Version { get; set; }
        public string Source { get; set; }
        public string ReaderToken { get; set; }
        public bool Showcase { get; set; }
        public bool Demo { get; set; }

        /// <summary>The book's HTML files by name (from data/books/&lt;id&gt;/).</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.Ordinal);

        /// <summary>The download: a zip of the same files, index.html at its root.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public byte[] Zip { get; set; }
    }

    public class AuthorData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
    }

    public class UnitData
    {
        public string Id { get; set; }
        public int Number { get; set; }
    }

    public class SubjectData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public bool IsTop { get; set; }
    }

    public class PublisherData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
    }

    public class References
    {
        public List<AuthorData> Authors { get; set; } = new List<AuthorData>();
        public List<UnitData> Units { get; set; } = new List<UnitData>();
        public List<SubjectData> Subjects { get; set; } = new List<SubjectData>();
        public List<PublisherData> Publishers { get; set; } = new List<PublisherData>();
    }

    public class CodeData
    {
        public string Code { get; set; }
        public List<string> BookIds { get; set; } = new List<string>();
        /// <summary>False for codes that only the web site takes.</summary>
        public bool ForApps { get; set; }
        public string UsedBy { get; set; }
    }

    public class ProductData
    {
        public string Id { get; set; }
        public string OriginalId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public double Price { get; set; }
        public int? Duration { get; set; }
        public List<string> BookIds { get; set; } = new List<string>();
    }

    public class SetupData
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class CartData
    {
        public string Id { get; set; }
        public string State { get; set; } = "new";
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>Products by original_id, the id the app sends.</summary>
        public List<string> ProductIds { get; } = new List<string>();
    }

    public class Store
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            // DRF writes UTF-8 as is; the app compares {"detail":"Недопустимый токен."} byte for byte.
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>Every change goes through this lock; requests come in parallel.</summary>
        public readonly object Sync = new object();

        public List<UserData> Users { get; }
        public List<BookData> Books { get; }
        public References Refs { get; }
        public List<CodeData> Codes { get; }
        public List<ProductData> Products { get; }
        public List<SetupData> Setup { get; }

        public Dictionary<string, List<JsonObject>> Bookmarks { get; } = new Dictionary<string, List<JsonObject>>();
        public Dictionary<string, List<JsonObject>> Notes { get; } = new Dictionary<string, List<JsonObject>>();
        public Dictionary<string, CartData> Carts { get; } = new Dictionary<string, CartData>();
        public Dictionary<string, string> Sessions { get; } = new Dictionary<string, string>();
        private int _nextId = 1;

        public Store(string dataDir)
        {
            Users = Read<List<UserData>>(dataDir, "users.json");
            Books = Read<List<BookData>>(dataDir, "books.json");
            Refs = Read<References>(dataDir, "references.json");
            Codes = Read<List<CodeData>>(dataDir, "codes.json");
            Products = Read<List<ProductData>>(dataDir, "products.json");
            Setup = Read<List<SetupData>>(dataDir, "setup.json");

            foreach (var book in Books)
            {
                var folder = Path.Combine(dataDir, "books", book.Id);
                using (var zip = new MemoryStream())
                {
                    using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                    {
                        foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                        {
                            var name = Path.GetRelativePath(folder, file).Replace('\\', '/');
                            var bytes = File.ReadAllBytes(file);
                            book.Files[name] = bytes;
                            using (var entry = archive.CreateEntry(name).Open())
                                entry.Write(bytes, 0, bytes.Length);
                        }
                        // A textbook's pictures and audio make it a few megabytes (the app offers a
                        // download from the card only from 2 MB on); these stand in for them.
                        using (var media = archive.CreateEntry("media.bin", CompressionLevel.NoCompression).Open())
                            media.Write(new byte[2 << 20], 0, 2 << 20);
                    }
                    book.Zip = zip.ToArray();
                }
            }
        }

        private static T Read<T>(string dataDir, string name) =>
            JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataDir, name)), Json);

        public UserData UserByToken(string token) => Users.FirstOrDefault(u => u.Token == token);

        public BookData Book(string id) => Books.FirstOrDefault(b => b.Id == id);

        public bool Owns(UserData user, BookData book)
        {
            lock (Sync)
                return user != null && user.Books.Contains(book.Id);
        }

        /// <summary>A demo book is open to anyone; any other only to a user who has it.</summary>
        public bool CanRead(UserData user, BookData book) => book.Demo || Owns(user, book);

        public string NextId()
        {
            lock (Sync)
                return (_nextId++).ToString();
        }

        /// <summary>Puts books in the user's bag (activation, certificate, purchase).</summary>
        public void Grant(UserData user, IEnumerable<string> bookIds)
        {
            lock (Sync)
                foreach (var id in bookIds)
                    if (!user.Books.Contains(id))
                        user.Books.Add(id);
        }

        /// <summary>
        /// Activates a code for the user. Returns null on success, otherwise the error code the
        /// app knows ("already_activated_by", "not_applicable_for_apps") or "invalid".
        /// </summary>
        public string Activate(UserData user, string code)
        {
            lock (Sync)
            {
                var found = Codes.FirstOrDefault(c => string.Equals(c.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (found == null)
                    return "invalid";
                if (found.UsedBy != null)
                    return "already_activated_by";
                if (!found.ForApps)
                    return "not_applicable_for_apps";

                found.UsedBy = user.Id;
                Grant(user, found.BookIds);
                return null;
            }
        }

        /// <summary>Spends one certificate on a showcase book. Returns null on success, else the reason.</summary>
        public string UseCertificate(UserData user, BookData book)
        {
            lock (Sync)
            {
                if (book == null || !book.Showcase)
                    return "Учебник не найден на витрине";
                if (user.Books.Contains(book.Id))
                    return "Учебник уже есть в портфеле";
                if (user.Certificates < 1)
                    return "Нет доступных сертификатов";

                user.Certificates--;
                Grant(user, new[] { book.Id });
                return null;
            }
        }

        public CartData Cart(UserData user)
        {
            lock (Sync)
            {
                if (!Carts.TryGetValue(user.Id, out var cart))
                {
                    cart = new CartData { Id = NextId(), CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow };
                    Carts[user.Id] = cart;
                }
                return cart;
            }
        }

        public ProductData Product(string originalId) => Products.FirstOrDefault(p => p.OriginalId == originalId);

        /// <summary>Session cookie value the download answers with, one per user for the run.</summary>
        public string Session(UserData user)
        {
            lock (Sync)
            {
                if (!Sessions.TryGetValue(user.Id, out var value))
                    Sessions[user.Id] = value = Guid.NewGuid().ToString("N");
                return value;
            }
        }
    }
}
