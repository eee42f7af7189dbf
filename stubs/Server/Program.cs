// Stands in for the publisher's backend, which can't be had here: the mobile API and book media on
// the site host ({baseurl}, e.g. http://media.test) and the shop API on its "api." host
// (http://api.media.test). It listens on 127.0.0.1 only; the app reaches both hosts through its own
// proxy setting (settings.json beside this file), so requests arrive in proxy form and are told
// apart by their Host. Data comes from the data folder beside the binary; what the app changes is
// kept in memory for the run.
//
// Sign-in convention (the sign-in service itself is not rebuilt; the IdentityModel stand-in makes
// no network call): the sign-in page hands back the authorization code "code-<userId>", the token
// endpoint turns it into the access token "token-<userId>", and the user-info call answers
// {"id":"<userId>"} for that token. Both values are listed per user in data/users.json
// (auth_code, token); this server accepts only tokens listed there, sent as
// "Authorization: Token <token>". Missing or unknown tokens are refused the way Django REST
// framework's TokenAuthentication refuses them (401, {"detail":"Недопустимый токен."}).
//
// Start: dotnet run --project stubs/Server -- <port> [<dataDir>]   (or --urls http://127.0.0.1:<port>)
// Tests: await Program.StartAsync(0) and Program.GetPort(app); the Store is in app.Services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Mivovan.Stubs.Server
{
    public static class Program
    {
        // Django REST framework's own messages (ru locale): the app reacts to the exact text.
        private const string InvalidToken = "Недопустимый токен.";
        private const string InvalidHeader = "Недопустимый заголовок токена. Не предоставлены учетные данные.";
        private const string NotProvided = "Учетные данные не были предоставлены.";
        private const string NoPermission = "У вас нет прав для выполнения этой операции.";
        private const string NotFound = "Не найдено.";

        public static async Task Main(string[] args)
        {
            var port = args.Length > 0 && int.TryParse(args[0], out var p) ? p : (int?)null;
            var dataDir = port != null && args.Length > 1 && !args[1].StartsWith("--") ? args[1] : null;
            var app = Create(args, port ?? (args.Contains("--urls") ? (int?)null : 5080), dataDir, true);
            await app.StartAsync();
            Console.WriteLine("Server stand-in listening on " + string.Join(", ", app.Urls));
            await app.WaitForShutdownAsync();
        }

        /// <summary>Starts the server on 127.0.0.1:port (0 picks a free port) for tests.</summary>
        public static async Task<WebApplication> StartAsync(int port, string dataDir = null)
        {
            var app = Create(Array.Empty<string>(), port, dataDir, false);
            await app.StartAsync();
            return app;
        }

        public static int GetPort(WebApplication app) =>
            new Uri(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First()).Port;

        private static WebApplication Create(string[] args, int? port, string dataDir, bool logRequests)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            if (logRequests)
                builder.Logging.AddSimpleConsole(o => o.SingleLine = true).SetMinimumLevel(LogLevel.Warning);
            if (port != null)
                builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            // Proxy-form requests carry the host in the request line; that host is the one meant.
            builder.WebHost.ConfigureKestrel(o => o.AllowHostHeaderOverride = true);
            builder.Services.AddSingleton(new Store(dataDir ?? Path.Combine(AppContext.BaseDirectory, "data")));

            var app = builder.Build();
            if (logRequests)
                app.Use(async (ctx, next) =>
                {
                    await next();
                    Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Host}{ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
                });

            var store = app.Services.GetRequiredService<Store>();
            MapSite(app.MapGroup("").AddEndpointFilter(async (c, next) => IsApiHost(c.HttpContext) ? Results.NotFound() : await next(c)), store);
            MapApi(app.MapGroup("").AddEndpointFilter(async (c, next) => IsApiHost(c.HttpContext) ? await next(c) : Results.NotFound()), store);
            return app;
        }

        private static bool IsApiHost(HttpContext ctx) => ctx.Request.Host.Host.StartsWith("api.", StringComparison.OrdinalIgnoreCase);

        private static IResult Json(object body, int status = 200) => Results.Json(body, Store.Json, statusCode: status);

        private static IResult Detail(string text, int status) => Json(new { detail = text }, status);

        /// <summary>"errors" first, keyed by field: the shape RequestManager turns into a message.</summary>
        private static IResult FieldError(string field, string code, string message, int status = 400) =>
            Json(new Dictionary<string, object> { ["errors"] = new Dictionary<string, object> { [field] = new[] { new { code, message } } } }, status);

        /// <summary>The shop API's error list: {"errors":[{title,detail,code,status}]}.</summary>
        private static IResult ApiError(string title, string detail, string code, int status) =>
            Json(new { errors = new[] { new { title, detail, code, status = status.ToString() } } }, status);

        #region Authentication

        /// <summary>
        /// TokenAuthentication's rules: no "Token" header means anonymous, a bare "Token" or an
        /// unknown key is refused. For book media a bare "Token " (what WebContainer sends when
        /// signed out) counts as anonymous, as a media server reads no header it can't use.
        /// </summary>
        private static string Authenticate(HttpContext ctx, Store store, out UserData user, bool media = false)
        {
            user = null;
            var parts = ctx.Request.Headers.Authorization.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || !parts[0].Equals("Token", StringComparison.OrdinalIgnoreCase))
                return null;
            if (parts.Length == 1)
                return media ? null : InvalidHeader;
            if (parts.Length > 2)
                return "Недопустимый заголовок токена. Токен не должен содержать пробелов.";
            user = store.UserByToken(parts[1]);
            return user == null ? InvalidToken : null;
        }

        /// <summary>Null when a user is signed in; otherwise the 401 the mobile API answers.</summary>
        private static IResult RequireUser(HttpContext ctx, Store store, out UserData user)
        {
            var error = Authenticate(ctx, store, out user) ?? (user == null ? NotProvided : null);
            if (error == null)
                return null;
            ctx.Response.Headers.WWWAuthenticate = "Token";
            return Detail(error, 401);
        }

        /// <summary>The shop API refuses in its own error shape and checks X-Account against the user.</summary>
        private static IResult ApiUser(HttpContext ctx, Store store, out UserData user, bool required)
        {
            var error = Authenticate(ctx, store, out user) ?? (required && user == null ? NotProvided : null);
            if (error != null)
                return ApiError("Unauthorized", error, "unauthorized", 401);
            var account = ctx.Request.Headers["X-Account"].ToString();
            if (user != null && account != "" && account != user.Id)
                return ApiError("Forbidden", "Нет доступа к аккаунту " + account, "forbidden", 403);
            return null;
        }

        #endregion

        #region Shapes

        /// <summary>The site host (book media live there), also when the shop API on "api." names it.</summary>
        private static string Origin(HttpContext ctx) =>
            $"{ctx.Request.Scheme}://{(IsApiHost(ctx) ? ctx.Request.Host.Value.Substring(4) : ctx.Request.Host.Value)}";

        private static object Author(AuthorData a) => new { id = a.Id, title = a.Title, last_name = a.LastName, first_name = a.FirstName, middle_name = a.MiddleName };

        private static IEnumerable<AuthorData> Authors(Store s, BookData b) => b.AuthorIds.Select(id => s.Refs.Authors.First(a => a.Id == id));

        private static IEnumerable<UnitData> Units(Store s, BookData b) => b.UnitIds.Select(id => s.Refs.Units.First(u => u.Id == id));

        private static SubjectData Subject(Store s, BookData b) => s.Refs.Subjects.First(x => x.Id == b.SubjectId);

        private static PublisherData Publisher(Store s, BookData b) => s.Refs.Publishers.First(x => x.Id == b.PublisherId);

        /// <summary>One entry of /books/ (BagResponse). download_url is relative: the app puts its api_url before it.</summary>
        private static object Bag(HttpContext ctx, Store s, BookData b) => new
        {
            id = b.Id,
            catalog_id = b.CatalogId,
            title = b.Title,
            description = b.Description,
            // Relative, like download_url: the app puts its api_url before a cover that is not https.
            cover_url = $"/media/covers/{b.Id}.png",
            authors = Authors(s, b).Select(Author),
            units = Units(s, b).Select(u => new { id = u.Id, title = $"{u.Number} класс", number = u.Number.ToString() }),
            subject = new { id = b.SubjectId, title = Subject(s, b).Title, is_top = Subject(s, b).IsTop },
            state = "active",
            category = new { id = b.Category.Id, title = b.Category.Title, external_id = b.Category.ExternalId, slug = b.Category.Slug, content_type = b.Category.ContentType },
            publisher = new { id = b.PublisherId, title = Publisher(s, b).Title },
            toolbar_disabled = false,
            // The book's folder without "index.html": the app asks for "<url>/index.html" and the pages beside it.
            reader = new { url = $"{Origin(ctx)}/media/ebook/{b.Id}", token = b.ReaderToken },
            have_demo = b.Demo,
            download_url = $"/api/v1/mobile/books/{b.Id}/download/",
            version = b.Version,
            size = b.Zip.LongLength,
            nomenklatura = b.Nomenklatura,
            source = b.Source,
        };

        /// <summary>
        /// All items go into one page, so next and previous are always null and count equals the
        /// number of results sent, unlike Django REST framework's page-number pagination, whose
        /// response shape this copies: that cuts a longer list at its page size and links the next
        /// and previous pages.
        /// </summary>
        private static object Page(IEnumerable<object> items)
        {
            var results = items.ToList();
            return new { count = results.Count, next = (string)null, previous = (string)null, results };
        }

        private static object Contentable(HttpContext ctx, Store s, BookData b, UserData user)
        {
            var owned = s.Owns(user, b);
            return new
            {
                id = b.CatalogId,
                type = "ebook",
                title = b.Title,
                description = b.Description,
                authors = Authors(s, b).Select(Author),
                subject = new { id = b.SubjectId, title = Subject(s, b).Title },
                units = Units(s, b).Select(u => new { id = u.Id, number = u.Number.ToString() }),
                publisher = new { id = b.PublisherId, title = Publisher(s, b).Title },
                state = owned ? "in_bag" : "available",
                remaining_days = owned ? 365 : 0,
                category = new { id = b.Category.Id, title = b.Category.Title, external_id = b.Category.ExternalId, slug = b.Category.Slug, content_type = b.Category.ContentType },
                have_demo = b.Demo,
                reader = new { url = $"{Origin(ctx)}/media/ebook/{b.Id}" },
            };
        }

        private static object Product(HttpContext ctx, Store s, ProductData p, UserData user) => new
        {
            id = p.Id,
            original_id = p.OriginalId,
            title = p.Title,
            description = p.Description,
            price = p.Price,
            duration = p.Duration,
            sellable = true,
            contentables = p.BookIds.Select(id => Contentable(ctx, s, s.Book(id), user)),
        };

        private static object Cart(HttpContext ctx, Store s, CartData cart, UserData user)
        {
            lock (s.Sync)
            {
                var products = cart.ProductIds.Select(s.Product).ToList();
                return new
                {
                    id = cart.Id,
                    state = cart.State,
                    created_at = cart.CreatedAt,
                    updated_at = cart.UpdatedAt,
                    sum = products.Sum(p => p.Price),
                    discount = 0,
                    products = products.Select(p => Product(ctx, s, p, user)).ToList(),
                };
            }
        }

        #endregion

        #region Site host: mobile API and book media

        private static void MapSite(RouteGroupBuilder site, Store store)
        {
            // The refusal on this route, and those on the demo list and the book download, carry
            // no WWW-Authenticate header, unlike Django REST framework, which sends
            // "WWW-Authenticate: Token" with the 401s of a view that uses TokenAuthentication;
            // here only RequireUser sets it.
            site.MapGet("/api/v1/mobile/setup/", (HttpContext ctx) =>
                Authenticate(ctx, store, out _) is string e ? Detail(e, 401) : Json(store.Setup));

            site.MapGet("/api/v1/mobile/user/{userId}/", (HttpContext ctx, string userId) =>
            {
                if (RequireUser(ctx, store, out var u) is IResult refused) return refused;
                if (u.Id != userId) return Detail(NoPermission, 403);
                return Json(new
                {
                    id = u.Id, email = u.Email, last_name = u.LastName, first_name = u.FirstName, middle_name = u.MiddleName,
                    phone = u.Phone, country = u.Country, city_name = u.CityName, birthday = u.Birthday, gender = u.Gender,
                    role = u.Role, avatar_url = u.AvatarUrl,
                });
            });

            // The user's bag; with ?code= the catalogue's books of that nomenklatura (the app shows them on its demo shelf).
            site.MapGet("/api/v1/mobile/books/", (HttpContext ctx, string code) =>
            {
                if (RequireUser(ctx, store, out var u) is IResult refused) return refused;
                List<BookData> books;
                lock (store.Sync)
                    books = code != null
                        ? store.Books.Where(b => b.Nomenklatura == code.Trim()).ToList()
                        : u.Books.Select(store.Book).ToList();
                return Json(Page(books.Select(b => Bag(ctx, store, b))));
            });

            site.MapGet("/api/v1/mobile/books/demo/", (HttpContext ctx) =>
                Authenticate(ctx, store, out _) is string e
                    ? Detail(e, 401)
                    : Json(Page(store.Books.Where(b => b.Demo).Select(b => Bag(ctx, store, b)))));

            // The book as a zip with index.html at its root; honours Range (206) for resumed downloads.
            site.MapGet("/api/v1/mobile/books/{id}/download/", (HttpContext ctx, string id) =>
            {
                var book = store.Book(id);
                if (book == null) return Detail(NotFound, 404);
                if (Authenticate(ctx, store, out var u) is string e) return Detail(e, 401);
                if (!store.CanRead(u, book))
                    return u == null ? Detail(NotProvided, 401) : Detail(NoPermission, 403);
                if (u != null)
                    ctx.Response.Cookies.Append("unisession", store.Session(u), new CookieOptions { Path = "/", Expires = DateTimeOffset.UtcNow.AddDays(30), HttpOnly = true });
                return Results.File(book.Zip, "application/zip", $"{book.Id}.zip", enableRangeProcessing: true);
            });

            // Online reading: the book's folder, as a web server serves a directory (".../5001" redirects to ".../5001/").
            site.MapGet("/media/ebook/{id}/{**file}", (HttpContext ctx, string id, string file) =>
            {
                var book = store.Book(id);
                if (book == null) return Results.NotFound();
                if (string.IsNullOrEmpty(file) && !ctx.Request.Path.Value.EndsWith("/"))
                    return Results.Redirect($"/media/ebook/{id}/", permanent: true);
                if (Authenticate(ctx, store, out var u, media: true) is string e) return Detail(e, 401);
                if (!store.CanRead(u, book))
                    return u == null ? Detail(NotProvided, 401) : Detail(NoPermission, 403);
                file = string.IsNullOrEmpty(file) ? "index.html" : file;
                if (!book.Files.TryGetValue(file, out var bytes)) return Results.NotFound();
                if (!new FileExtensionContentTypeProvider().TryGetContentType(file, out var type)) type = "application/octet-stream";
                return Results.File(bytes, type.StartsWith("text/") ? type + "; charset=utf-8" : type, enableRangeProcessing: true);
            });

            // Covers are public, as on a CDN: the image loader sends no token.
            site.MapGet("/media/covers/{id}.png", (string id) =>
                store.Book(id) is BookData book && book.Files.TryGetValue("cover.png", out var cover) ? Results.File(cover, "image/png") : Results.NotFound());

            site.MapGet("/api/v1/mobile/certificates/", (HttpContext ctx) =>
            {
                if (RequireUser(ctx, store, out var u) is IResult refused) return refused;
                lock (store.Sync)
                    return Json(new { result = new { status = "ok", success = "true", data = new { certificates = u.Certificates } } });
            });

            site.MapGet("/api/v1/mobile/showcase/", (HttpContext ctx, string title, string authors) =>
            {
                if (RequireUser(ctx, store, out var u) is IResult refused) return refused;
                var items = store.Books.Where(b => b.Showcase)
                    .Select(b => new
                    {
                        exists = store.Owns(u, b) ? "true" : "false",
                        authors = string.Join(", ", Authors(store, b).Select(a => a.Title)),
                        title = b.Title,
                        publisher_name = Publisher(store, b).Title,
                        nomenklatura = b.Nomenklatura,
                    })
                    .Where(i => string.IsNullOrWhiteSpace(title) || i.title.Contains(title.Trim(), StringComparison.OrdinalIgnoreCase))
                    .Where(i => string.IsNullOrWhiteSpace(authors) || i.authors.Contains(authors.Trim(), StringComparison.OrdinalIgnoreCase));
                return Json(Page(items));
            });

            // No "error" key on success: the app throws on any top-level "error".
            site.MapPost("/api/v1/mobile/certificates/use/", (HttpContext ctx, string item_code) =>
            {
                if (RequireUser(ctx, store, out var u) is IResult refused) return refused;
                var book = store.Books.FirstOrDefault(b => b.Nomenklatura == item_code);
                var failure = store.UseCertificate(u, book);
                if (failure != null)
                    return Json(new { success = false, error = new { message = failure } }, book == null ? 404 : 400);
                lock (store.Sync)
                    return Json(new { success = true, result = new { status = "ok", success = true, data = new { certificates = u.Certificates } } });
            });

            site.MapPost("/api/v1/mobile/activate/", async (HttpContext ctx) =>
            {
                if (RequireUser(ctx, store, out var u) is IResult refused) return refused;
                var code = (await ReadBody(ctx))?["code"]?.GetValue<string>();
                if (string.IsNullOrWhiteSpace(code))
                    return FieldError("code", "required", "Это поле обязательно");
                return store.Activate(u, code) switch
                {
                    null => Json(new { status = "activated" }),
                    "already_activated_by" => FieldError("code", "already_activated_by", "Код уже активирован"),
                    "not_applicable_for_apps" => FieldError("code", "not_applicable_for_apps", "Код действует только на сайте"),
                    _ => FieldError("code", "invalid", "Код не найден"),
                };
            });

            MapNotepad(site, store, "bookmarks", "bookmark", store.Bookmarks);
            MapNotepad(site, store, "notes", "note", store.Notes);
        }

        /// <summary>Bookmarks and notes: a per-user list; create takes {"&lt;item&gt;":{...}} and answers the stored item.</summary>
        private static void MapNotepad(RouteGroupBuilder site, Store store, string path, string item, Dictionary<string, List<JsonObject>> lists)
        {
            List<JsonObject> ListOf(UserData u)
            {
                if (!lists.TryGetValue(u.Id, out var list))
                    lists[u.Id] = list = new List<JsonObject>();
                return list;
            }

            site.MapGet($"/api/v1/mobile/notepad/{path}/", (HttpContext ctx) =>
            {
                if (RequireUser(ctx, store, out var u) is IResult refused) return refused;
                lock (store.Sync)
                    return Json(Page(ListOf(u).Select(o => o.DeepClone())));
            });

            site.MapPost($"/api/v1/mobile/notepad/{path}/", async (HttpContext ctx) =>
            {
                if (RequireUser(ctx, store, out var u) is IResult refused) return refused;
                if ((await ReadBody(ctx))?[item] is not JsonObject fields)
                    return FieldError(item, "required", "Это поле обязательно");
                var now = DateTime.UtcNow;
                fields["id"] = store.NextId();
                fields["action"] = "create";
                fields["created_at"] = now;
                fields["updated_at"] = now;
                lock (store.Sync)
                    ListOf(u).Add((JsonObject)fields.DeepClone());
                return Json(fields, 201);
            });

            site.MapDelete($"/api/v1/mobile/notepad/{path}/{{id}}/", (HttpContext ctx, string id) =>
            {
                if (RequireUser(ctx, store, out var u) is IResult refused) return refused;
                lock (store.Sync)
                    return ListOf(u).RemoveAll(o => o["id"]?.GetValue<string>() == id) > 0 ? Results.NoContent() : Detail(NotFound, 404);
            });
        }

        private static async Task<JsonNode> ReadBody(HttpContext ctx)
        {
            try
            {
                return await JsonNode.ParseAsync(ctx.Request.Body);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        #endregion

        #region api. host: shop, cart, filters, full-text search

        private static void MapApi(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/api/shop/products/search.json", (HttpContext ctx) =>
            {
                if (ApiUser(ctx, store, out var u, false) is IResult refused) return refused;
                var q = ctx.Request.Query;
                string[] Ids(string key) => q[key].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var query = q["filter[query]"].ToString().Trim();
                var units = Ids("filter[unit_ids]");
                var subjects = Ids("filter[subject_ids]");
                var publishers = Ids("filter[publisher_ids]");
                var authors = Ids("filter[author_ids]");
                var page = int.TryParse(q["page"], out var pg) && pg > 0 ? pg : 1;
                var perPage = int.TryParse(q["per_page"], out var pp) && pp > 0 ? pp : 60;

                var found = store.Products.Where(p =>
                {
                    var books = p.BookIds.Select(store.Book).ToList();
                    return (query == "" || p.Title.Contains(query, StringComparison.OrdinalIgnoreCase))
                        && (units.Length == 0 || books.Any(b => b.UnitIds.Intersect(units).Any()))
                        && (subjects.Length == 0 || books.Any(b => subjects.Contains(b.SubjectId)))
                        && (publishers.Length == 0 || books.Any(b => publishers.Contains(b.PublisherId)))
                        && (authors.Length == 0 || books.Any(b => b.AuthorIds.Intersect(authors).Any()));
                }).OrderBy(p => p.Title).ToList();

                var totalPages = (found.Count + perPage - 1) / perPage;
                return Json(new
                {
                    products = found.Skip((page - 1) * perPage).Take(perPage).Select(p => Product(ctx, store, p, u)),
                    meta = new
                    {
                        current_page = page,
                        next_page = page < totalPages ? page + 1 : (int?)null,
                        prev_page = page > 1 ? page - 1 : (int?)null,
                        total_pages = totalPages,
                        total_count = found.Count,
                    },
                });
            });

            api.MapGet("/api/shop/products/{productId}", (HttpContext ctx, string productId) =>
            {
                if (ApiUser(ctx, store, out var u, false) is IResult refused) return refused;
                var p = store.Products.FirstOrDefault(x => x.Id == productId || x.OriginalId == productId);
                return p == null ? ApiError("Not found", "Товар не найден", "not_found", 404) : Json(Product(ctx, store, p, u));
            });

            api.MapGet("/api/units", (HttpContext ctx) => ApiUser(ctx, store, out _, false) ?? Json(new
            {
                units = store.Refs.Units.OrderBy(x => x.Number).Select(x => new { id = x.Id, number = x.Number, is_public = true }),
                total_count = store.Refs.Units.Count.ToString(),
            }));
            api.MapGet("/api/subjects", (HttpContext ctx) => ApiUser(ctx, store, out _, false) ?? Json(new
            {
                subjects = store.Refs.Subjects.Select(x => new { id = x.Id, title = x.Title, name = x.Name, is_top = x.IsTop, is_public = true }),
                total_count = store.Refs.Subjects.Count.ToString(),
            }));
            api.MapGet("/api/authors", (HttpContext ctx) => ApiUser(ctx, store, out _, false) ?? Json(new
            {
                authors = store.Refs.Authors.Select(x => new { id = x.Id, title = x.Title, last_name = x.LastName, first_name = x.FirstName, middle_name = x.MiddleName, is_public = true }),
                total_count = store.Refs.Authors.Count.ToString(),
            }));
            api.MapGet("/api/publishers", (HttpContext ctx) => ApiUser(ctx, store, out _, false) ?? Json(new
            {
                publishers = store.Refs.Publishers.Select(x => new { id = x.Id, title = x.Title, short_name = x.ShortName, full_name = x.FullName, is_public = true }),
                total_count = store.Refs.Publishers.Count.ToString(),
            }));

            api.MapGet("/api/v2/accounts", (HttpContext ctx) => ApiUser(ctx, store, out var u, true) ??
                Json(new[] { new { id = u.Id, is_company = false, user_id = u.Id } }));

            api.MapGet("/api/shop/orders/cart", (HttpContext ctx) =>
                ApiUser(ctx, store, out var u, true) ?? Json(Cart(ctx, store, store.Cart(u), u)));

            api.MapPut("/api/shop/orders/cart/add", async (HttpContext ctx) =>
            {
                if (ApiUser(ctx, store, out var u, true) is IResult refused) return refused;
                var (ids, error) = await CartIds(ctx, store);
                if (error != null) return error;
                var cart = store.Cart(u);
                lock (store.Sync)
                {
                    if (ids.Select(store.Product).FirstOrDefault(p => p.BookIds.All(b => u.Books.Contains(b))) is ProductData had)
                        return ApiError("Unprocessable", $"«{had.Title}» уже в портфеле", "in_bag", 422);
                    cart.ProductIds.AddRange(ids.Where(id => !cart.ProductIds.Contains(id)).Distinct());
                    cart.UpdatedAt = DateTime.UtcNow;
                }
                return Json(Cart(ctx, store, cart, u));
            });

            api.MapMethods("/api/shop/orders/cart/del", new[] { "PATCH" }, async (HttpContext ctx) =>
            {
                if (ApiUser(ctx, store, out var u, true) is IResult refused) return refused;
                var (ids, error) = await CartIds(ctx, store);
                if (error != null) return error;
                var cart = store.Cart(u);
                lock (store.Sync)
                {
                    cart.ProductIds.RemoveAll(ids.Contains);
                    cart.UpdatedAt = DateTime.UtcNow;
                }
                return Json(Cart(ctx, store, cart, u));
            });

            // Buying at once is only for free products: anything with a price goes through the cart and a payment.
            api.MapPut("/api/shop/orders/cart/quick", async (HttpContext ctx) =>
            {
                if (ApiUser(ctx, store, out var u, true) is IResult refused) return refused;
                var (ids, error) = await CartIds(ctx, store);
                if (error != null) return error;
                var products = ids.Select(store.Product).ToList();
                if (products.Sum(p => p.Price) > 0)
                    return ApiError("Unprocessable", "Требуется оплата", "payment_required", 422);
                store.Grant(u, products.SelectMany(p => p.BookIds));
                var now = DateTime.UtcNow;
                return Json(new
                {
                    id = store.NextId(), state = "payed", created_at = now, updated_at = now, sum = 0, discount = 0,
                    products = products.Select(p => Product(ctx, store, p, u)).ToList(),
                });
            });

            // No payment ever reaches this stand-in, so a cart with anything to pay stays unpaid.
            api.MapPut("/api/shop/orders/cart/confirm", (HttpContext ctx) =>
            {
                if (ApiUser(ctx, store, out var u, true) is IResult refused) return refused;
                var cart = store.Cart(u);
                lock (store.Sync)
                {
                    var products = cart.ProductIds.Select(store.Product).ToList();
                    if (products.Count == 0 || products.Sum(p => p.Price) > 0)
                        return Json(new { id = cart.Id, state = cart.State });
                    store.Grant(u, products.SelectMany(p => p.BookIds));
                    store.Carts.Remove(u.Id);
                    return Json(new { id = cart.Id, state = "payed" });
                }
            });

            // The app-store receipt check: no store here to confirm a payment, so every receipt is refused.
            api.MapPost("/api/shop/payments/apple/notify", (HttpContext ctx) =>
                ApiUser(ctx, store, out _, true) ?? ApiError("Unprocessable", "Чек не подтверждён", "invalid_receipt", 422));

            api.MapGet("/api/catalogs/{catalogId}/search", (HttpContext ctx, string catalogId, string query) =>
            {
                if (ApiUser(ctx, store, out var u, true) is IResult refused) return refused;
                var book = store.Books.FirstOrDefault(b => b.CatalogId == catalogId);
                if (book == null) return ApiError("Not found", "Каталог не найден", "not_found", 404);
                if (!store.CanRead(u, book)) return ApiError("Forbidden", NoPermission, "forbidden", 403);
                var excerpts = Search(book, (query ?? "").Trim());
                return Json(new { meta = new { total_count = excerpts.Count, suggest = Array.Empty<string>() }, excerpts });
            });
        }

        /// <summary>Reads {"cart":{"product_ids":[...]}}; every id must be a product's original_id.</summary>
        private static async Task<(List<string>, IResult)> CartIds(HttpContext ctx, Store store)
        {
            var ids = ((await ReadBody(ctx))?["cart"]?["product_ids"] as JsonArray)?.Select(n => n?.ToString()).ToList();
            if (ids == null || ids.Count == 0)
                return (null, ApiError("Unprocessable", "Не указаны товары", "blank", 422));
            if (ids.FirstOrDefault(id => store.Product(id) == null) is string unknown)
                return (null, ApiError("Not found", $"Товар {unknown} не найден", "not_found", 404));
            return (ids, null);
        }

        /// <summary>
        /// Full-text search over the book's pages (pageN.html gives paper page N): each hit gives
        /// the text around it and the whole word it falls in.
        /// </summary>
        private static List<object> Search(BookData book, string query)
        {
            var result = new List<object>();
            if (query.Length == 0) return result;
            foreach (var (name, bytes) in book.Files.OrderBy(f => f.Key, StringComparer.Ordinal))
            {
                var number = Regex.Match(name, @"^page(\d+)\.html?$");
                if (!number.Success) continue;
                var body = Regex.Match(System.Text.Encoding.UTF8.GetString(bytes), "<body[^>]*>(.*)</body>", RegexOptions.Singleline).Groups[1].Value;
                var text = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]+>", " ")), @"\s+", " ").Trim();
                for (var at = text.IndexOf(query, StringComparison.OrdinalIgnoreCase); at >= 0; at = text.IndexOf(query, at + query.Length, StringComparison.OrdinalIgnoreCase))
                {
                    int start = at, end = at + query.Length;
                    while (start > 0 && char.IsLetterOrDigit(text[start - 1])) start--;
                    while (end < text.Length && char.IsLetterOrDigit(text[end])) end++;
                    var from = Math.Max(0, start - 40);
                    var to = Math.Min(text.Length, end + 40);
                    result.Add(new { excerpt = text.Substring(from, to - from), word = new[] { text.Substring(start, end - start) }, paper_page = int.Parse(number.Groups[1].Value) });
                }
            }
            return result;
        }

        #endregion
    }
}
