// Stand-in web API server (see Program.cs): the router methods, uploads, statics and the plain
// sign-in stand-in. Codes follow the client's Norlenex.WebApi.Model.ErrorCode; -6 is the
// client's ResultCodes.NeedLogin.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;

namespace WebApiServer;

public class Api
{
    private const int NeedLogin = -6;
    private const int WrongPassword = -18, NoTheSamePassword = -19, SamePassword = -21, NoFoundUser = -22;
    private const int NoFoundTemplateID = -23, PrivateTemplateCountOutOfLimit = -14, InvalidVerifyCode = -13;
    private const int InvalidArgument = -1, AccountNoExist = -15, NoRegistedAccount = -404, RegistedAccount = -405;
    /// <summary>Sign-in (wxpc) codes: 30 not bound yet, 32 no such account, 33 refused.</summary>
    private const int NoBindedAccount = 30, WxNoAccount = 32, WxRefused = 33;
    /// <summary>Verification-code types (client's VerifyCodeType) that need an existing or a new account.</summary>
    private static readonly string[] ForExisting = ["1", "3", "4", "6"], ForNew = ["2", "5"];

    private readonly Store _store;
    private readonly ILogger _log;
    private readonly Dictionary<string, Func<Call, Reply>> _methods;

    private record Call(Func<string, string> P, JsonObject Body, User User);

    private record Reply(int Code, string Desc, JsonNode Data = null, int Total = 0);

    public Api(Store store, ILogger log)
    {
        _store = store;
        _log = log;
        _methods = new()
        {
            ["code.send"] = SendCode,
            ["mobile.check"] = c => CheckCode(c.P("mobile"), c.P("verification_code"), true),
            ["user.register"] = Register,
            ["username.login"] = Login,
            ["user.logout"] = c => Ok(),
            ["password.reset"] = ResetPassword,
            ["password.find"] = FindPassword,
            ["storage.get"] = c => Ok(new JsonObject { ["limitTemplateCount"] = _store.TemplateLimit, ["usedTemplateCount"] = MyTemplates(c).Count }),
            ["user.info.update"] = c => SetUser(c, u => { u.head_img_url = c.P("head_img_url") ?? u.head_img_url; u.nick_name = c.P("nick_name") ?? u.nick_name; }),
            ["userAddress.update"] = c => SetUser(c, u => u.address = c.P("address")),
            ["userCompanyName.update"] = c => SetUser(c, u => u.company_name = c.P("companyName")),
            ["userIndustry.update"] = c => SetUser(c, u => u.industry = c.P("industry")),
            ["userAdditionInfo.get"] = c => Ok(new JsonObject
            {
                ["address"] = c.User.address, ["headImgUrl"] = c.User.head_img_url, ["phone"] = c.User.mobile,
                ["company_name"] = c.User.company_name, ["nickname"] = c.User.nick_name, ["industry"] = c.User.industry,
                ["wx_open_id"] = c.User.wx_open_id, ["userId"] = c.User.user_id, ["username"] = c.User.mobile,
            }),
            ["mobile.new"] = NewMobile,
            ["feedback.upload"] = Feedback,
            ["templateTube.get"] = c => c.P("is_public") == "1" ? Catalog("templateTube.get", c)
                : c.User == null ? new Reply(NeedLogin, "need login") : Page(MyTemplates(c).OrderByDescending(t => (string)t["updateTime"]), c),
            ["templateTube.upload"] = UploadTemplate,
            ["template.delete"] = c => Delete(_store.Templates, "template_id", c),
            ["logo.get"] = c => c.P("is_public") == "1" ? Catalog("logo.get", c)
                : c.User == null ? new Reply(NeedLogin, "need login") : Page(_store.Logos.Where(l => (string)l["user_id"] == c.User.user_id), c),
            ["logo.upload"] = AddLogo,
            ["logo.delete"] = c => Delete(_store.Logos, "logo_id", c),
        };
        foreach (var method in new[] { "template.classification.get", "logo.classification.get", "poster.get", "posterPC.get",
                     "machine.get", "tubeTemplate.TubeConsumablesSpec.get", "frame.classificationAndFrame.get",
                     "symbol.classificationAndSymbol.get", "userAdditionIndustry.get" })
            _methods[method] = c => Catalog(method, c);
    }

    /// <summary>Methods that work without a session; every other one needs a signed-in user.</summary>
    private static readonly HashSet<string> Open = ["code.send", "mobile.check", "user.register", "username.login", "user.logout",
        "password.find", "feedback.upload", "template.classification.get", "logo.classification.get", "poster.get", "posterPC.get",
        "machine.get", "tubeTemplate.TubeConsumablesSpec.get", "frame.classificationAndFrame.get",
        "symbol.classificationAndSymbol.get", "userAdditionIndustry.get", "templateTube.get", "logo.get"];

    public async Task<IResult> Router(HttpContext context)
    {
        var query = context.Request.Query;
        var body = HttpMethods.IsPost(context.Request.Method)
            ? JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject
            : null;
        string P(string name) => body?[name] is JsonValue v ? v.ToString() : query.TryGetValue(name, out var q) ? q.ToString() : null;
        var method = query["method"].ToString();
        Reply reply;
        lock (_store.Lock)
        {
            var user = P("session") is { } s && _store.Sessions.TryGetValue(s, out var id) ? _store.Users.FirstOrDefault(u => u.user_id == id) : null;
            if (!_methods.TryGetValue(method, out var handler))
                reply = new Reply(InvalidArgument, "unknown method " + method);
            else if (user == null && !Open.Contains(method))
                reply = new Reply(NeedLogin, "need login");
            else
                reply = handler(new Call(P, body, user));
        }
        return Json(reply);
    }

    private static IResult Json(Reply r) => Results.Text(
        new JsonObject { ["code"] = r.Code, ["desc"] = r.Desc, ["total"] = r.Total, ["data"] = r.Data }.ToJsonString(),
        "application/json; charset=utf-8");

    private static Reply Ok(JsonNode data = null, int total = 0) => new(0, "success", data, total);

    // ---- accounts ----

    private Reply SendCode(Call c)
    {
        var mobile = c.P("mobile");
        var type = c.P("type");
        if (string.IsNullOrWhiteSpace(mobile))
            return new Reply(InvalidArgument, "mobile missing");
        if (ForExisting.Contains(type) && _store.FindUser(mobile) == null)
            return new Reply(NoRegistedAccount, "account not registered");
        if (ForNew.Contains(type) && _store.FindUser(mobile) != null)
            return new Reply(RegistedAccount, "account already registered");
        var code = Random.Shared.Next(100000, 1000000).ToString();
        _store.Codes[mobile] = code;
        // The stand-in sends no SMS: the code goes to the log and to <DataDir>/codes.log.
        _log.LogInformation("Verification code for {Mobile}: {Code}", mobile, code);
        File.AppendAllText(Path.Combine(_store.DataDir, "codes.log"), $"{mobile} {code}\n");
        return Ok();
    }

    private Reply CheckCode(string mobile, string code, bool remember)
    {
        if (string.IsNullOrEmpty(mobile) || !_store.Codes.TryGetValue(mobile, out var sent) || sent != code)
            return new Reply(InvalidVerifyCode, "invalid verification code");
        if (remember)
            _store.Checked.Add(mobile);
        else
            _store.Codes.Remove(mobile);
        return Ok();
    }

    private JsonObject UserInfo(User u) => new()
    {
        ["session"] = _store.NewSession(u), ["user_id"] = u.user_id, ["user_name"] = u.mobile,
        ["nick_name"] = u.nick_name, ["head_img_url"] = u.head_img_url, ["expires_in"] = 30 * 24 * 3600,
    };

    private Reply Register(Call c)
    {
        var mobile = c.P("mobile");
        if (string.IsNullOrWhiteSpace(mobile) || string.IsNullOrEmpty(c.P("password")))
            return new Reply(-409, "account, password and code can't be empty");
        if (_store.FindUser(mobile) != null)
            return new Reply(RegistedAccount, "account already registered");
        var check = CheckCode(mobile, c.P("verification_code"), false);
        if (check.Code != 0)
            return check;
        var user = new User
        {
            user_id = Guid.NewGuid().ToString("N"), mobile = mobile, regions = c.P("regions"),
            password = Store.Hash(c.P("password")), nick_name = mobile,
        };
        _store.Users.Add(user);
        _store.Save();
        return Ok(UserInfo(user));
    }

    private Reply Login(Call c)
    {
        var user = _store.FindUser(c.P("mobile"));
        if (user == null)
            return new Reply(AccountNoExist, "account does not exist");
        if (user.password != Store.Hash(c.P("password")))
            return new Reply(WrongPassword, "wrong password");
        return Ok(UserInfo(user));
    }

    private Reply ResetPassword(Call c)
    {
        if (c.User.password != Store.Hash(c.P("password")))
            return new Reply(WrongPassword, "wrong password");
        if (c.P("new_password1") != c.P("new_password2"))
            return new Reply(NoTheSamePassword, "passwords differ");
        if (c.P("new_password1") == c.P("password"))
            return new Reply(SamePassword, "new password equals the old one");
        return SetUser(c, u => u.password = Store.Hash(c.P("new_password1")));
    }

    private Reply FindPassword(Call c)
    {
        var user = _store.FindUser(c.P("mobile"));
        if (user == null)
            return new Reply(NoFoundUser, "no such user");
        if (!_store.Checked.Remove(user.mobile))
            return new Reply(InvalidVerifyCode, "verification code not checked");
        if (c.P("new_password1") != c.P("new_password2"))
            return new Reply(NoTheSamePassword, "passwords differ");
        user.password = Store.Hash(c.P("new_password1"));
        _store.Save();
        return Ok();
    }

    private Reply NewMobile(Call c)
    {
        var mobile = c.P("mobile");
        if (_store.FindUser(mobile) != null)
            return new Reply(RegistedAccount, "account already registered");
        var check = CheckCode(mobile, c.P("verification_code"), false);
        return check.Code != 0 ? check : SetUser(c, u => u.mobile = mobile);
    }

    private Reply SetUser(Call c, Action<User> change)
    {
        change(c.User);
        _store.Save();
        return Ok();
    }

    private Reply Feedback(Call c)
    {
        var item = c.Body?.DeepClone().AsObject() ?? [];
        item["user_id"] = c.User?.user_id;
        item["time"] = Now();
        _store.Feedback.Add(item);
        _store.Save();
        return Ok();
    }

    // ---- templates and logos ----

    private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    private List<JsonObject> MyTemplates(Call c) => _store.Templates.Where(t => (string)t["user_id"] == c.User.user_id).ToList();

    private Reply UploadTemplate(Call c)
    {
        if (c.Body == null)
            return new Reply(InvalidArgument, "template missing");
        var id = c.P("template_id");
        JsonObject template;
        if (string.IsNullOrWhiteSpace(id))
        {
            if (MyTemplates(c).Count >= _store.TemplateLimit)
                return new Reply(PrivateTemplateCountOutOfLimit, "template limit reached");
            template = new JsonObject { ["template_id"] = Guid.NewGuid().ToString("N"), ["user_id"] = c.User.user_id, ["createTime"] = Now() };
            _store.Templates.Add(template);
        }
        else
        {
            template = MyTemplates(c).FirstOrDefault(t => (string)t["template_id"] == id);
            if (template == null)
                return new Reply(NoFoundTemplateID, "no such template");
        }
        foreach (var (key, value) in c.Body)
            if (key is not ("template_id" or "user_id" or "createTime"))
                template[key] = value?.DeepClone();
        template["updateTime"] = Now();
        _store.Save();
        return Ok(template.DeepClone());
    }

    private Reply AddLogo(Call c)
    {
        if (string.IsNullOrWhiteSpace(c.P("logo_image")))
            return new Reply(InvalidArgument, "logo image missing");
        var logo = new JsonObject
        {
            ["logo_id"] = Guid.NewGuid().ToString("N"), ["user_id"] = c.User.user_id, ["logo_name"] = c.P("logo_name"),
            ["logo_image"] = c.P("logo_image"), ["client_type"] = int.TryParse(c.P("client_type"), out var t) ? t : 0,
        };
        _store.Logos.Add(logo);
        _store.Save();
        return Ok(logo.DeepClone());
    }

    private Reply Delete(List<JsonObject> list, string key, Call c)
    {
        var id = c.P(key);
        var item = list.FirstOrDefault(i => (string)i[key] == id && (string)i["user_id"] == c.User.user_id);
        if (item == null)
            return new Reply(NoFoundTemplateID, "no such item");
        list.Remove(item);
        _store.Save();
        return Ok();
    }

    // ---- catalogues ----

    /// <summary>
    /// A seed list filtered by every request value whose name is a field of the item (e.g.
    /// classification_type_id, machineId, language, isShow), then paged when page_no/page_size
    /// are given.
    /// </summary>
    private Reply Catalog(string method, Call c) =>
        Page(_store.Seed(method).Where(item => item is not JsonObject o
            || o.All(f => f.Value is not JsonValue v || c.P(f.Key) is not { } want || v.ToString() == want)), c);

    private static Reply Page(IEnumerable<JsonNode> items, Call c)
    {
        var all = items.ToList();
        var page = all.AsEnumerable();
        if (int.TryParse(c.P("page_no"), out var no) && int.TryParse(c.P("page_size"), out var size) && no > 0 && size > 0)
            page = page.Skip((no - 1) * size).Take(size);
        return Ok(new JsonArray(page.Select(i => i.DeepClone()).ToArray()), all.Count);
    }

    // ---- files ----

    public async Task<IResult> Upload(HttpRequest request, bool keepName)
    {
        var form = await request.ReadFormAsync();
        var file = form.Files["file"] ?? form.Files.FirstOrDefault();
        if (file == null)
            return Json(new Reply(-27, "no file"));
        var id = Guid.NewGuid().ToString("N");
        var name = Path.GetFileName(file.FileName);
        var url = keepName ? $"/design/{id}/{name}" : $"/uploads/{id}{Path.GetExtension(name)}";
        var path = Path.Combine(_store.FilesDir, url.TrimStart('/'));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        await using (var stream = File.Create(path))
            await file.CopyToAsync(stream);
        return Json(Ok(new JsonObject { ["file_id"] = id, ["file_url"] = url }));
    }

    /// <summary>An uploaded file, else a seed file (seed/statics).</summary>
    public IResult Static(string path)
    {
        foreach (var root in new[] { _store.FilesDir, Path.Combine(_store.SeedDir, "statics") })
        {
            var full = Path.GetFullPath(Path.Combine(root, path ?? ""));
            if (full.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar) && File.Exists(full))
                return Results.File(full, new FileExtensionContentTypeProvider().TryGetContentType(full, out var type) ? type : "application/octet-stream");
        }
        return Results.NotFound();
    }

    // ---- sign-in stand-in (wxpc/...) ----

    /// <summary>
    /// Plain stand-in for the third-party sign-in: the login URL is a page of this server that
    /// goes on at once to the sign-in callback (login); a state is bound to an account with its
    /// password (buildUserByState) or a verification code (buildUserByStateAndCode), which marks
    /// the account bound (wx_open_id); getUserInfo signs the bound account in, else answers 30.
    /// </summary>
    public async Task<IResult> WeChat(HttpContext context, string name)
    {
        var query = context.Request.Query;
        var body = HttpMethods.IsPost(context.Request.Method)
            ? JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject
            : null;
        string P(string key) => body?[key] is JsonValue v ? v.ToString() : query.TryGetValue(key, out var q) ? q.ToString() : null;
        // The sign-in page stands for the QR code scanned and confirmed at once: it sends the
        // browser on to the sign-in callback (login) with a code and the state.
        if (name == "page")
            return Results.Redirect($"/wxpc/login?code={Guid.NewGuid():N}&state={Uri.EscapeDataString(P("state") ?? "")}");
        if (name == "login")
            return Results.Content($"<html><body><p>Stand-in sign-in confirmed for state {System.Net.WebUtility.HtmlEncode(P("state"))}.</p></body></html>", "text/html");
        Reply reply;
        lock (_store.Lock)
        {
            var state = P("state");
            var user = _store.FindUser(P("userName"));
            reply = name switch
            {
                "getPcLoginUrl" => Ok($"{context.Request.Scheme}://{context.Request.Host}/wxpc/page?state={Uri.EscapeDataString(state ?? "")}"),
                "getUserInfo" => state != null && _store.States.TryGetValue(state, out var id)
                    ? Ok(UserInfo(_store.Users.First(u => u.user_id == id)))
                    : new Reply(NoBindedAccount, "state not bound to an account"),
                "userPhoneVerify" => user != null ? Ok() : new Reply(WxNoAccount, "account does not exist"),
                "buildUserByState" => user == null ? new Reply(WxNoAccount, "account does not exist")
                    : user.password != Store.Hash(P("password")) ? new Reply(WxRefused, "wrong password") : Bind(state, user),
                "buildUserByStateAndCode" => user == null ? new Reply(WxNoAccount, "account does not exist")
                    : CheckCode(user.mobile, P("verifyCode"), false) is { Code: not 0 } ? new Reply(WxRefused, "invalid verification code") : Bind(state, user),
                _ => new Reply(InvalidArgument, "unknown sign-in call " + name),
            };
        }
        return Json(reply);
    }

    private Reply Bind(string state, User user)
    {
        if (string.IsNullOrEmpty(state))
            return new Reply(WxRefused, "state missing");
        _store.States[state] = user.user_id;
        user.wx_open_id ??= Guid.NewGuid().ToString("N");
        _store.Save();
        return Ok();
    }
}
