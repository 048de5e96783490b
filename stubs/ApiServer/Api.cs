// Stand-in server: the endpoint plumbing every area uses (JSON, the session check, refusals).
using Newtonsoft.Json;
using telvolia.Services.Models;

namespace ApiServer;

/// <summary>A refusal: the status and the message the client shows.</summary>
public class StubError : Exception
{
    public int Status { get; }
    public object Body { get; }

    public StubError(int status, string message) : base(message)
    {
        Status = status;
        Body = new ErrorResp { Errors = message };
    }

    public StubError(int status, UserLoginErrorResp body) : base(body.Errors)
    {
        Status = status;
        Body = body;
    }
}

/// <summary>
/// Endpoint plumbing: JSON in and out with Newtonsoft (the client's serializer), the session
/// check for every request that carries a SessionKey, and one lock over the state.
/// </summary>
public static class Api
{
    public static void Post<TReq>(this WebApplication app, StubState state, string path, Func<Account, TReq, object> handler) where TReq : BaseReq =>
        app.MapPost(path, ctx => Handle(ctx, state, handler));

    public static void Put<TReq>(this WebApplication app, StubState state, string path, Func<Account, TReq, object> handler) where TReq : BaseReq =>
        app.MapPut(path, ctx => Handle(ctx, state, handler));

    public static void Delete<TReq>(this WebApplication app, StubState state, string path, Func<Account, TReq, object> handler) where TReq : BaseReq =>
        app.MapDelete(path, ctx => Handle(ctx, state, handler));

    /// <summary>A request that needs no session (sign-in, registration, the marquee).</summary>
    public static void PostAnon<TReq>(this WebApplication app, StubState state, string path, Func<TReq, object> handler) =>
        app.MapPost(path, ctx => Handle<TReq>(ctx, state, (_, req) => handler(req), authenticate: false));

    private static async Task Handle<TReq>(HttpContext ctx, StubState state, Func<Account, TReq, object> handler, bool authenticate = true)
    {
        try
        {
            var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            var req = JsonConvert.DeserializeObject<TReq>(body);
            if (req == null && authenticate)
                throw new StubError(400, "请求内容为空");
            object result;
            lock (state)
            {
                var account = authenticate ? state.Authenticate((req as BaseReq)?.SessionKey) : null;
                result = handler(account, req);
            }
            await Write(ctx, 200, result ?? new { });
        }
        catch (StubError e)
        {
            await Write(ctx, e.Status, e.Body);
        }
    }

    public static Task Write(HttpContext ctx, int status, object body)
    {
        ctx.Response.StatusCode = status;
        if (body is byte[] bytes)
        {
            ctx.Response.ContentType = "application/octet-stream";
            return ctx.Response.Body.WriteAsync(bytes).AsTask();
        }
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(JsonConvert.SerializeObject(body));
    }

    /// <summary>One page of a list, PageIndex counted from 1.</summary>
    public static List<T> Page<T>(this IEnumerable<T> items, int pageIndex, int pageSize) =>
        items.Skip(Math.Max(0, pageIndex - 1) * Math.Max(1, pageSize)).Take(Math.Max(1, pageSize)).ToList();
}
