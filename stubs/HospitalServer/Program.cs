// Stand-in for the hospital server that the bedside terminal talks to: the HTTP API, the purchase
// pages, the websocket hub and the Redmine-like ticket calls. Everything is kept in memory, seeded
// from seed.json. Its billing step is a stand-in too: purchases end unpaid (cancelled) unless the
// server was started with --paid, which only tests pass.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Linq;

var paid = args.Contains("--paid");
var builder = WebApplication.CreateBuilder(args.Where(a => a != "--paid").ToArray());
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
app.UseWebSockets();

var invariant = CultureInfo.InvariantCulture;
var jsonOptions = new JsonSerializerOptions
{
    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    PropertyNameCaseInsensitive = true,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
};
var db = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), jsonOptions);
var gate = new object();
var requests = new List<StoredRequest>();
var uploads = new Dictionary<string, byte[]>();
var issues = new Dictionary<int, XElement>();
var sockets = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();

app.MapGet("/", () => "Hospital server stand-in (billing: " + (paid ? "paid" : "unpaid") + ")");

#region API

app.MapPost("/api/{mac}/{site}/{userId}/{**path}", async (HttpContext ctx, string userId, string path) =>
{
    var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
    Func<string, string> field = key => (form != null && form.ContainsKey(key) ? form[key].ToString() : "").Trim();
    string notice;
    IResult answer;
    lock (gate)
    {
        answer = Handle(userId, (path ?? "").Trim('/'), field, ServiceIds(form), out notice);
    }
    if (notice != null)
    {
        await Broadcast(notice);
    }
    return answer;
});

IResult Handle(string userId, string path, Func<string, string> field, List<string> serviceIds, out string notice)
{
    notice = null;
    var user = userId == "0" ? null : db.Users.FirstOrDefault(u => u.Id == userId);
    var noUser = userId == "0" ? "No user is signed in" : "Unknown user";
    if (path == "billing/buy_package" || path == "billing/buy_services")
    {
        var buyer = field("user") == "" ? user : db.Users.FirstOrDefault(u => u.Id == field("user"));
        return Buy(buyer, path == "billing/buy_package", field, serviceIds, out notice);
    }
    if (path.StartsWith("billing/refund_ledger/"))
    {
        return RefundLedger(user, path.Substring("billing/refund_ledger/".Length), field);
    }
    switch (path)
    {
        case "register_user":
            return RegisterUser(field);
        case "login_user":
            return LoginUser(field);
        case "change_password":
            return ChangePassword(user, field);
        case "get_security_questions":
            return Ok(db.SecurityQuestions.Select(q => new { question = q }).ToList());
        case "get_security_question":
        {
            var account = Accounts(field).FirstOrDefault(u => u.SecurityQuestion != null);
            return account == null ? Fail("Unknown account") : Ok(new { question = account.SecurityQuestion });
        }
        case "recover_password":
            return RecoverPassword(field);
        case "update_user":
            return user == null ? Fail(noUser) : UpdateUser(user, field);
        case "update_credentials":
            return user == null ? Fail(noUser) : UpdateCredentials(user, field);
        case "get_magic_pin":
            if (user == null)
            {
                return Fail(noUser);
            }
            user.Pin ??= RandomNumberGenerator.GetInt32(0, 10000).ToString("0000", invariant);
            return Ok(new { pin = user.Pin });
        case "get_theme":
            return Ok(db.Theme);
        case "get_terminal_info":
            return Ok(new { terminalGroups = db.TerminalGroups, hospitalName = db.HospitalName });
        case "admin_login":
        {
            var admin = db.Administrators.FirstOrDefault(a => a.Username == field("username"));
            return admin == null || admin.Password != field("password") ? Fail("Wrong administrator password") : Ok(new { administrator = admin.Username });
        }
        case "billing/get_user_services":
            return user == null ? Fail(noUser) : Ok(OwnedJson(user));
        case "billing/get_payment_history":
            return user == null ? Fail(noUser) : Ok(db.Ledger.Where(l => l.UserId == user.Id).Select(LedgerJson).ToList());
        case "billing/get_services_and_packages":
            return Ok(new { packages = new { billing = new { billingPackages = db.Packages.Select(PackageJson).ToList() } } });
        case "billing/get_refund_fields":
            return Ok(new { refundReasons = db.RefundReasons, refundMethods = db.RefundMethods });
        case "billing/store_request":
            return StoreRequest(user, noUser, field);
    }
    return Fail("Unknown call: " + path, 404);
}

IResult RegisterUser(Func<string, string> field)
{
    var anonymous = field("is_anonymous");
    if (anonymous == "1" || anonymous.Equals("true", StringComparison.OrdinalIgnoreCase))
    {
        var guest = new UserRec { Id = NextId(db.Users.Select(u => u.Id)), IsAnonymous = true, Password = NewPassword(null) };
        db.Users.Add(guest);
        return Ok(new { id = guest.Id, password = guest.Password });
    }
    var missing = new[] { "first_name", "last_name", "date_of_birth", "security_question", "security_answer" }.Where(k => field(k) == "").ToList();
    if (missing.Count > 0)
    {
        return Fail("Missing fields: " + string.Join(", ", missing));
    }
    var dob = ParseDate(field("date_of_birth"));
    if (dob == null)
    {
        return Fail("Invalid date of birth");
    }
    var email = field("e_mail");
    if (email != "" && !email.Contains('@'))
    {
        return Fail("Invalid e-mail");
    }
    if (UserByEmail(email) != null)
    {
        return Fail("E-mail already registered");
    }
    var user = new UserRec
    {
        Id = NextId(db.Users.Select(u => u.Id)),
        Email = email == "" ? null : email,
        DateOfBirth = dob,
        FirstName = field("first_name"),
        LastName = field("last_name"),
        Telephone = field("telephone"),
        SecurityQuestion = field("security_question"),
        SecurityAnswer = field("security_answer"),
        Password = NewPassword(dob)
    };
    db.Users.Add(user);
    return Ok(new { id = user.Id, password = user.Password });
}

IResult LoginUser(Func<string, string> field)
{
    var password = field("password");
    var user = password == "" ? null : Accounts(field).FirstOrDefault(u => u.Password == password);
    return user == null ? Fail("Wrong credentials") : Ok(UserJson(user));
}

IResult ChangePassword(UserRec current, Func<string, string> field)
{
    var accounts = Accounts(field);
    var account = current != null && accounts.Contains(current) ? current : accounts.FirstOrDefault() ?? current;
    if (account == null)
    {
        return Fail("Unknown account");
    }
    account.Password = NewPassword(account.DateOfBirth);
    return Ok(new { password = account.Password });
}

IResult RecoverPassword(Func<string, string> field)
{
    var accounts = Accounts(field);
    if (accounts.Count == 0)
    {
        return Fail("Unknown account");
    }
    var answer = field("security_answer");
    var account = accounts.FirstOrDefault(u => answer != "" && string.Equals(u.SecurityAnswer?.Trim(), answer, StringComparison.OrdinalIgnoreCase));
    if (account == null)
    {
        return Fail("Wrong answer");
    }
    account.Password = NewPassword(account.DateOfBirth);
    return Ok(new { id = account.Id, password = account.Password });
}

IResult UpdateUser(UserRec user, Func<string, string> field)
{
    DateTime? dob = null;
    if (field("date_of_birth") != "" && (dob = ParseDate(field("date_of_birth"))) == null)
    {
        return Fail("Invalid date of birth");
    }
    if (Taken(user, dob ?? user.DateOfBirth, user.Password))
    {
        return Fail("Another account has this date of birth and password. Change the password first");
    }
    user.DateOfBirth = dob ?? user.DateOfBirth;
    user.FirstName = field("first_name") == "" ? user.FirstName : field("first_name");
    user.LastName = field("last_name") == "" ? user.LastName : field("last_name");
    user.Telephone = field("telephone") == "" ? user.Telephone : field("telephone");
    return Ok(UserJson(user));
}

IResult UpdateCredentials(UserRec user, Func<string, string> field)
{
    if (!user.IsAnonymous && field("old_password") != user.Password)
    {
        return Fail("Wrong password");
    }
    var email = field("e_mail");
    if (email != "" && !email.Contains('@'))
    {
        return Fail("Invalid e-mail");
    }
    var owner = UserByEmail(email);
    if (owner != null && owner != user)
    {
        return Fail("E-mail already registered");
    }
    var password = field("password") == "" ? user.Password : field("password");
    if (Taken(user, user.DateOfBirth, password))
    {
        return Fail("This password can't be used. Please choose another");
    }
    if (email != "")
    {
        user.Email = email;
        user.IsAnonymous = false;
    }
    user.Password = password;
    return Ok(UserJson(user));
}

IResult StoreRequest(UserRec user, string noUser, Func<string, string> field)
{
    var type = field("requestType");
    var text = field("text");
    if (type != "refund" && type != "assistance")
    {
        return Fail("Unknown request type");
    }
    if (type == "refund" && user == null)
    {
        return Fail(noUser);
    }
    if (type == "refund" && text == "")
    {
        return Fail("The refund request needs a reason");
    }
    var request = new StoredRequest(NextId(requests.Select(r => r.Id)), user?.Id, type, text, DateTime.Now);
    requests.Add(request);
    return Ok(new { id = request.Id, requestType = type, text, timestamp = Stamp(request.Timestamp) });
}

IResult RefundLedger(UserRec user, string ledgerId, Func<string, string> field)
{
    var admin = db.Administrators.FirstOrDefault(a => a.Username == field("administrator"));
    if (admin == null)
    {
        return Fail("Unknown administrator");
    }
    var purchase = db.Ledger.FirstOrDefault(l => l.Id == ledgerId && l.TransactionType == "purchase" && (user == null || l.UserId == user.Id));
    if (purchase == null)
    {
        return Fail("Unknown ledger entry");
    }
    var amount = ParseNumber(field("refundAmount"));
    if (amount == null || amount < 0)
    {
        return Fail("Invalid refund amount");
    }
    var refunded = db.Ledger.Where(l => l.TransactionType == "refund" && l.RefundOf == purchase.Id).Sum(l => l.Amount);
    if (amount > purchase.Amount - refunded + 0.005)
    {
        return Fail("The refund amount is over the purchase");
    }
    var reason = FieldKey(db.RefundReasons, field("refundReason"));
    var method = FieldKey(db.RefundMethods, field("method"));
    if (reason == null || method == null)
    {
        return Fail(reason == null ? "Unknown refund reason" : "Unknown refund method");
    }
    var removed = field("refundUserItemsRemoved") == "true";
    var refund = new LedgerRec
    {
        Id = NextId(db.Ledger.Select(l => l.Id)),
        UserId = purchase.UserId,
        PackageId = purchase.PackageId,
        ServiceIds = purchase.ServiceIds.ToList(),
        Timestamp = DateTime.Now,
        TransactionType = "refund",
        Amount = Math.Round(amount.Value, 2),
        RefundReason = reason,
        Method = method,
        Notes = field("notes"),
        RefundUserItemsRemoved = removed,
        RefundOf = purchase.Id,
        Administrator = admin.Username
    };
    db.Ledger.Add(refund);
    if (removed)
    {
        db.Users.FirstOrDefault(u => u.Id == purchase.UserId)?.Services.RemoveAll(s => s.LedgerId == purchase.Id);
    }
    return Ok(LedgerJson(refund));
}

IResult Buy(UserRec user, bool package, Func<string, string> field, List<string> serviceIds, out string notice)
{
    notice = Notice("services_changed", new Dictionary<string, object> { ["data"] = null });
    if (user == null)
    {
        return Page(400, "Payment failed", "No user is signed in.");
    }
    var bundle = package ? db.Packages.FirstOrDefault(p => p.Id == field("packageID")) : null;
    if (package && bundle == null)
    {
        return Page(404, "Payment failed", "Unknown package.");
    }
    var bought = (package ? bundle.ServiceIds : serviceIds).Select(id => db.Services.FirstOrDefault(s => s.Id == id)).ToList();
    if (bought.Count == 0 || bought.Contains(null))
    {
        return Page(404, "Payment failed", "Unknown or no services.");
    }
    var days = field("duration") == "" ? 1 : ParseNumber(field("duration"));
    if (days == null || days <= 0)
    {
        return Page(400, "Payment failed", "Invalid duration.");
    }
    var price = package ? bundle.TotalPrice * (bundle.IsPricePerDay ? days.Value : 1) : bought.Sum(s => s.TotalPrice * (s.IsPricePerDay ? days.Value : 1));
    if (!paid)
    {
        return Page(200, "Payment cancelled", "The payment was not completed. Nothing was charged and no service was added.");
    }
    var ledger = new LedgerRec
    {
        Id = NextId(db.Ledger.Select(l => l.Id)),
        UserId = user.Id,
        PackageId = bundle?.Id,
        ServiceIds = bought.Select(s => s.Id).ToList(),
        Timestamp = DateTime.Now,
        TransactionType = "purchase",
        Amount = Math.Round(price, 2)
    };
    db.Ledger.Add(ledger);
    var expires = DateTime.Now.AddDays(days.Value);
    foreach (var service in bought)
    {
        user.Services.Add(new OwnedService { ServiceId = service.Id, LedgerId = ledger.Id, ExpirationDate = expires, Quantity = service.Quantity });
    }
    notice = Notice("services_changed", new { data = new { ledger = ledger.Id } });
    return Page(200, "Payment completed", "Thank you. The services were added to your account.");
}

#endregion

#region Websocket

app.Map("/ws", async (HttpContext ctx) =>
{
    if (!ctx.WebSockets.IsWebSocketRequest)
    {
        ctx.Response.StatusCode = 400;
        return;
    }
    using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
    var sending = new SemaphoreSlim(1, 1);
    sockets[socket] = sending;
    try
    {
        await SendTo(socket, Notice("hospital_server", new { connected = true }));
        var buffer = new byte[8192];
        var message = new MemoryStream();
        while (socket.State == WebSocketState.Open)
        {
            var frame = await socket.ReceiveAsync(buffer, ctx.RequestAborted);
            if (frame.MessageType == WebSocketMessageType.Close)
            {
                sockets.TryRemove(socket, out _);
                await sending.WaitAsync();
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                break;
            }
            message.Write(buffer, 0, frame.Count);
            if (frame.EndOfMessage)
            {
                var text = Encoding.UTF8.GetString(message.ToArray());
                message.SetLength(0);
                if (frame.MessageType == WebSocketMessageType.Text)
                {
                    await Broadcast(text);
                }
            }
        }
    }
    catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
    {
    }
    finally
    {
        sockets.TryRemove(socket, out _);
    }
});

async Task SendTo(WebSocket socket, string text)
{
    if (!sockets.TryGetValue(socket, out var sending))
    {
        return;
    }
    await sending.WaitAsync();
    try
    {
        if (socket.State == WebSocketState.Open)
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
    catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
    {
        sockets.TryRemove(socket, out _);
    }
    finally
    {
        sending.Release();
    }
}

Task Broadcast(string text)
{
    return Task.WhenAll(sockets.Keys.Select(s => SendTo(s, text)));
}

string Notice(string verb, object value)
{
    return JsonSerializer.Serialize(new Dictionary<string, object> { ["verb"] = verb, ["object"] = value }, jsonOptions);
}

#endregion

#region Ticket server

app.MapPost("/redmine/uploads.xml", async (HttpContext ctx) =>
{
    if (!KnownKey(ctx))
    {
        return Results.StatusCode(401);
    }
    var body = new MemoryStream();
    await ctx.Request.Body.CopyToAsync(body);
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    lock (gate)
    {
        uploads[token] = body.ToArray();
    }
    return Xml(201, new XElement("upload", new XElement("token", token)));
});

app.MapPost("/redmine/issues.xml", async (HttpContext ctx) =>
{
    if (!KnownKey(ctx))
    {
        return Results.StatusCode(401);
    }
    XElement posted;
    try
    {
        posted = XElement.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
    }
    catch (XmlException)
    {
        return Xml(422, Errors("The request is not valid XML"));
    }
    if (posted.Name != "issue" || string.IsNullOrWhiteSpace((string)posted.Element("subject")))
    {
        return Xml(422, Errors("Subject cannot be blank"));
    }
    lock (gate)
    {
        var attachments = new XElement("attachments", new XAttribute("type", "array"));
        foreach (var upload in posted.Element("uploads")?.Elements("upload") ?? Enumerable.Empty<XElement>())
        {
            if (!uploads.TryGetValue(((string)upload.Element("token") ?? "").Trim(), out var file))
            {
                return Xml(422, Errors("Attachment token is invalid"));
            }
            attachments.Add(new XElement("attachment",
                new XElement("id", issues.Values.Sum(i => i.Element("attachments").Elements().Count()) + attachments.Elements().Count() + 1),
                new XElement("filename", (string)upload.Element("filename") ?? ""),
                new XElement("filesize", file.Length)));
        }
        var id = issues.Count + 1;
        var issue = new XElement("issue", new XElement("id", id), new XElement("project", new XAttribute("id", (string)posted.Element("project_id") ?? "")));
        issue.Add(posted.Elements().Where(e => e.Name != "uploads" && e.Name != "id").Select(e => new XElement(e)));
        issue.Add(new XElement("created_on", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", invariant)), attachments);
        issues[id] = issue;
        return Xml(201, issue);
    }
});

bool KnownKey(HttpContext ctx)
{
    return db.TicketApiKeys.Contains(ctx.Request.Headers["X-Redmine-API-Key"].ToString());
}

IResult Xml(int status, XElement element)
{
    return Results.Content("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + element, "application/xml; charset=utf-8", Encoding.UTF8, status);
}

XElement Errors(string message)
{
    return new XElement("errors", new XAttribute("type", "array"), new XElement("error", message));
}

#endregion

#region Helpers

IResult Ok(object result)
{
    return Results.Json(new Dictionary<string, object> { ["success"] = true, ["result"] = result, ["error"] = null }, jsonOptions);
}

IResult Fail(string error, int status = 200)
{
    return Results.Json(new Dictionary<string, object> { ["success"] = false, ["result"] = null, ["error"] = error }, jsonOptions, statusCode: status);
}

IResult Page(int status, string title, string text)
{
    var html = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head>\n<body><h1>" + title + "</h1><p>" + WebUtility.HtmlEncode(text) + "</p></body></html>\n";
    return Results.Content(html, "text/html; charset=utf-8", Encoding.UTF8, status);
}

Dictionary<string, object> UserJson(UserRec u)
{
    var json = new Dictionary<string, object> { ["id"] = u.Id, ["email"] = u.Email };
    if (u.DateOfBirth != null)
    {
        json["dateOfBirth"] = Stamp(u.DateOfBirth.Value);
    }
    json["firstName"] = u.FirstName;
    json["lastName"] = u.LastName;
    json["telephone"] = u.Telephone;
    json["isAnonymous"] = u.IsAnonymous;
    json["password"] = u.Password;
    json["services"] = OwnedJson(u);
    return json;
}

// expirationDate is left out for catalogue items (it has no value there); restDuration is the
// number of seconds left for an owned service, -1 when it never expires, 0 in the catalogue.
Dictionary<string, object> ServiceJson(ServiceRec s, OwnedService owned = null)
{
    var json = new Dictionary<string, object> { ["id"] = s.Id, ["name"] = s.Name, ["plugin"] = s.Plugin, ["totalPrice"] = s.TotalPrice, ["isPricePerDay"] = s.IsPricePerDay };
    if (owned?.ExpirationDate != null)
    {
        json["expirationDate"] = Stamp(owned.ExpirationDate.Value);
    }
    json["restDuration"] = owned == null ? 0L : owned.ExpirationDate == null ? -1L : Math.Max(0L, (long)(owned.ExpirationDate.Value - DateTime.Now).TotalSeconds);
    json["quantity"] = owned?.Quantity ?? s.Quantity;
    return json;
}

// The user's owned services, as get_user_services/ and the sign-in answer write them.
List<Dictionary<string, object>> OwnedJson(UserRec user)
{
    var json = new List<Dictionary<string, object>>();
    foreach (var owned in user.Services)
    {
        var service = db.Services.FirstOrDefault(s => s.Id == owned.ServiceId);
        if (service != null)
        {
            json.Add(ServiceJson(service, owned));
        }
    }
    return json;
}

Dictionary<string, object> PackageJson(PackageRec p)
{
    var json = ServiceJson(p);
    json["standAlone"] = p.StandAlone;
    json["services"] = p.ServiceIds.Select(id => db.Services.FirstOrDefault(s => s.Id == id)).Where(s => s != null).Select(s => new { service = ServiceJson(s) }).ToList();
    return json;
}

Dictionary<string, object> LedgerJson(LedgerRec l)
{
    var package = db.Packages.FirstOrDefault(p => p.Id == l.PackageId);
    var json = new Dictionary<string, object>
    {
        ["id"] = l.Id,
        ["packageItem"] = package == null ? null : PackageJson(package),
        ["services"] = l.ServiceIds.Select(id => db.Services.FirstOrDefault(s => s.Id == id)).Where(s => s != null).Select(s => ServiceJson(s)).ToList(),
        ["timestamp"] = Stamp(l.Timestamp),
        ["transactionType"] = l.TransactionType,
        ["amount"] = l.Amount
    };
    if (l.TransactionType == "refund")
    {
        json["refundReason"] = l.RefundReason;
        json["method"] = l.Method;
        json["notes"] = l.Notes;
        json["refundUserItemsRemoved"] = l.RefundUserItemsRemoved;
    }
    return json;
}

// The accounts a form names: by e_mail when given, otherwise by date_of_birth.
List<UserRec> Accounts(Func<string, string> field)
{
    if (field("e_mail") != "")
    {
        var user = UserByEmail(field("e_mail"));
        return user == null ? new List<UserRec>() : new List<UserRec> { user };
    }
    var dob = ParseDate(field("date_of_birth"));
    return dob == null ? new List<UserRec>() : db.Users.Where(u => u.DateOfBirth?.Date == dob.Value.Date).ToList();
}

UserRec UserByEmail(string email)
{
    return email == "" ? null : db.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
}

// Passwords are six random digits (the terminal types them on a numeric keyboard), never the
// password of another account with the same date of birth, so that date and password name one account.
string NewPassword(DateTime? dob)
{
    while (true)
    {
        var password = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(invariant);
        if (!Taken(null, dob, password))
        {
            return password;
        }
    }
}

// Whether another account than this one has the date of birth and password.
bool Taken(UserRec user, DateTime? dob, string password)
{
    return dob != null && db.Users.Any(u => u != user && u.DateOfBirth?.Date == dob.Value.Date && u.Password == password);
}

string NextId(IEnumerable<string> ids)
{
    return (ids.Select(id => long.TryParse(id, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString(invariant);
}

string FieldKey(Dictionary<string, string> fields, string value)
{
    return fields.ContainsKey(value) ? value : fields.FirstOrDefault(f => f.Value == value).Key;
}

List<string> ServiceIds(IFormCollection form)
{
    if (form == null)
    {
        return new List<string>();
    }
    return form.Keys.Where(k => k.StartsWith("serviceIDs["))
        .OrderBy(k => int.TryParse(k.Substring("serviceIDs".Length).Trim('[', ']'), out var i) ? i : -1)
        .SelectMany(k => form[k].ToArray())
        .Where(v => !string.IsNullOrWhiteSpace(v))
        .Select(v => v.Trim())
        .ToList();
}

string Stamp(DateTime value)
{
    return value.ToString("yyyy-MM-dd'T'HH:mm:ss", invariant);
}

DateTime? ParseDate(string value)
{
    return DateTime.TryParseExact(value, new[] { "yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm:ss" }, invariant, DateTimeStyles.None, out var date) ? date.Date : null;
}

double? ParseNumber(string value)
{
    return double.TryParse(value.Replace(',', '.'), NumberStyles.Float, invariant, out var number) ? number : null;
}

#endregion

Console.WriteLine("Hospital server stand-in, billing " + (paid ? "paid (--paid)" : "unpaid"));
app.Run();

#region Data

class Seed
{
    public string HospitalName { get; set; }
    public List<string> TerminalGroups { get; set; } = new();
    public List<string> SecurityQuestions { get; set; } = new();
    public List<UserRec> Users { get; set; } = new();
    public List<ServiceRec> Services { get; set; } = new();
    public List<PackageRec> Packages { get; set; } = new();
    public List<LedgerRec> Ledger { get; set; } = new();
    public Dictionary<string, string> RefundReasons { get; set; } = new();
    public Dictionary<string, string> RefundMethods { get; set; } = new();
    public List<AdminRec> Administrators { get; set; } = new();
    public JsonNode Theme { get; set; }
    public List<string> TicketApiKeys { get; set; } = new();
}

class UserRec
{
    public string Id { get; set; }
    public string Email { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Telephone { get; set; }
    public bool IsAnonymous { get; set; }
    public string Password { get; set; }
    public string SecurityQuestion { get; set; }
    public string SecurityAnswer { get; set; }
    public string Pin { get; set; }
    public List<OwnedService> Services { get; set; } = new();
}

class OwnedService
{
    public string ServiceId { get; set; }
    public string LedgerId { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public int? Quantity { get; set; }
}

class ServiceRec
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Plugin { get; set; }
    public double TotalPrice { get; set; }
    public bool IsPricePerDay { get; set; }
    public int Quantity { get; set; } = -1;
}

class PackageRec : ServiceRec
{
    public bool StandAlone { get; set; }
    public List<string> ServiceIds { get; set; } = new();
}

class LedgerRec
{
    public string Id { get; set; }
    public string UserId { get; set; }
    public string PackageId { get; set; }
    public List<string> ServiceIds { get; set; } = new();
    public DateTime Timestamp { get; set; }
    public string TransactionType { get; set; }
    public double Amount { get; set; }
    public string RefundReason { get; set; }
    public string Method { get; set; }
    public string Notes { get; set; }
    public bool RefundUserItemsRemoved { get; set; }
    public string RefundOf { get; set; }
    public string Administrator { get; set; }
}

class AdminRec
{
    public string Username { get; set; }
    public string Password { get; set; }
}

record StoredRequest(string Id, string UserId, string RequestType, string Text, DateTime Timestamp);

#endregion
