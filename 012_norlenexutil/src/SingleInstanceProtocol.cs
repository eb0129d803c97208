/*
 * Line format for passing a second launch's arguments to the running instance. Encode turns
 * arguments into lines, sending ActivateToken when there are none. Decode drops blank lines, BOMs
 * and the control tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norlenex.Util;

/// <summary>
/// 单实例 IPC 协议：二次启动时将命令行参数传给已有实例。
/// </summary>
public static class SingleInstanceProtocol
{
    /// <summary>
    /// 无额外参数时，发送此令牌表示「请求激活窗口」
    /// </summary>
    public const string ActivateToken = "__ACTIVATE__";

    /// <summary>
    /// 消息结束令牌
    /// </summary>
    public const string EndToken = "__END__";

    /// <summary>
    /// 服务端收到消息后的应答
    /// </summary>
    public const string AckToken = "OK";

    /// <summary>
    /// 将命令行参数编码为发送行列表
    /// </summary>
    public static string[] Encode(string[] args)
    {
        if (args == null || args.Length == 0)
            return [ActivateToken];

        // If every argument is blank, the result is an empty array rather than ActivateToken. For
        // example, ["", " "] gives [].
        return [.. args.Where(a => !string.IsNullOrWhiteSpace(a))];
    }

    /// <summary>
    /// 从收到的行列表中解析出业务参数
    /// </summary>
    public static string[] Decode(IEnumerable<string> lines)
    {
        if (lines == null)
            return Array.Empty<string>();

        return [.. lines
            .Where(l => !string.IsNullOrWhiteSpace(l))
            .Select(l => l.Trim().TrimStart('\uFEFF')) // 去除可能的 BOM
            .Where(l => l.Length > 0 && l != EndToken && l != ActivateToken)];
    }
}
