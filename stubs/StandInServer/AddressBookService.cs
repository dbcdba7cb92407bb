// Stands in for the web address book (https://{AddressBookServerURL}/addressbook_webapi/v1/addressbook/{mdn}...,
// WinWELNEFENClient/src/WebAddressBook/WebAddressBook.cs calls it). It keeps contacts per MDN,
// asked with Basic authentication (MDN and login token, challenged first). An MDN has a book once a
// contact is added to it; before that its list is 404 NotFound. The list is all contacts, or with
// changesonly=true and If-Modified-Since those changed since; Last-Modified is the book's last change.
// Add, edit and delete answer 202 Accepted.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

static class AddressBookService
{
    public class WebContact
    {
        public string? id { get; set; }
        public string? firstName { get; set; }
        public string? lastName { get; set; }
        public List<string>? mobiles { get; set; }
        public List<string>? telHome { get; set; }
        public List<string>? telWork { get; set; }
        public string? photo { get; set; }
    }

    public static void Map(WebApplication app, HashSet<string> accounts)
    {
        var books = new Dictionary<string, Dictionary<string, (WebContact Contact, DateTime Changed)>>();
        int lastId = 0;
        const string Path = "/addressbook_webapi/v1/addressbook/{mdn}";
        // Unlike a 401 of its own, a Results.Challenge would need an authentication scheme set up.
        IResult? Refused(HttpContext context, string mdn)
        {
            string? header = context.Request.Headers.Authorization;
            lock (accounts)
                if (header != null && header.StartsWith("Basic ") && Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))) is string login
                    && login.StartsWith(mdn + ":") && accounts.Contains(login))
                    return null;
            context.Response.Headers.WWWAuthenticate = "Basic realm=\"addressbook\"";
            return Results.StatusCode(401);
        }
        DateTime Second(DateTime time) => new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);

        app.MapGet(Path, (HttpContext context, string mdn, bool? changesonly) =>
        {
            lock (books)
            {
                if (Refused(context, mdn) is IResult refused)
                    return refused;
                if (!books.TryGetValue(mdn, out var book))
                    return Results.NotFound();
                DateTime? since = changesonly == true ? context.Request.GetTypedHeaders().IfModifiedSince?.UtcDateTime : null;
                context.Response.GetTypedHeaders().LastModified = book.Count == 0 ? DateTime.UtcNow : book.Values.Max(c => c.Changed);
                return Results.Json(new { status = "ok", mdn, contacts = book.Values.Where(c => since == null || Second(c.Changed) > since).Select(c => c.Contact).ToList() });
            }
        });
        app.MapPost(Path + "/contacts", (HttpContext context, string mdn, WebContact contact) =>
        {
            lock (books)
            {
                if (Refused(context, mdn) is IResult refused)
                    return refused;
                if (!books.TryGetValue(mdn, out var book))
                    books[mdn] = book = new();
                contact.id = (++lastId).ToString();
                book[contact.id] = (contact, DateTime.UtcNow);
                return Results.StatusCode(202);
            }
        });
        app.MapPut(Path + "/contacts/{id}", (HttpContext context, string mdn, string id, WebContact contact) =>
        {
            lock (books)
            {
                if (Refused(context, mdn) is IResult refused)
                    return refused;
                if (!books.TryGetValue(mdn, out var book) || !book.ContainsKey(id))
                    return Results.NotFound();
                contact.id = id;
                book[id] = (contact, DateTime.UtcNow);
                return Results.StatusCode(202);
            }
        });
        app.MapDelete(Path + "/contacts/{id}", (HttpContext context, string mdn, string id) =>
        {
            lock (books)
            {
                if (Refused(context, mdn) is IResult refused)
                    return refused;
                return books.TryGetValue(mdn, out var book) && book.Remove(id) ? Results.StatusCode(202) : Results.NotFound();
            }
        });
    }
}
