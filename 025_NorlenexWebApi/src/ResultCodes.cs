using Norlenex.WebApi.Model;

namespace Norlenex.WebApi
{
    /// <summary>
    /// Reply codes the client handles itself: NeedLogin (the session is no longer valid) clears
    /// the session and raises ApiBase.LoginError; ApiError marks a request that failed before a
    /// reply could be read (network or parse error).
    /// </summary>
    public enum ResultCodes
    {
        Success = ErrorCode.Success,
        NeedLogin = ErrorCode.LoginError,
        ApiError = ErrorCode.NetworkError,
    }
}
