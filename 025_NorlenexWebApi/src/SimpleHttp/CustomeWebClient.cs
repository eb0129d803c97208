/*
 * Sends HTTP/1.1 requests over TLS by running BouncyCastle's TLS client on a raw TcpClient socket,
 * writing the request line and headers by hand and parsing the response text itself. Each public
 * method opens its own connection, does the handshake through MyTlsClient with the URL host,
 * writes one request marked Connection: close, and reads until the server closes the stream. Get,
 * Post, PostEx and UploadFile return body text only when the status line contains "200", otherwise
 * an empty string, and hand chunked bodies to ReadChunkedBody. DownloadFile buffers the whole
 * response and saves its last Content-Length bytes to a file. The class keeps no state between
 * calls.
 */
using Org.BouncyCastle.Tls.Crypto.Impl.BC;
using Org.BouncyCastle.Tls;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Net.Http;

namespace Norlenex.WebApi.SimpleHttp
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls, and disposing it releases
    /// nothing.
    /// </summary>
    public class CustomeWebClient : IDisposable
    {
        /// <summary>
        /// Returns the GET body as text, or an empty string when the status line lacks "200".
        /// Headers are skipped line by line. If a Transfer-Encoding header mentions chunked, the
        /// body is decoded chunk by chunk. Otherwise all that is left on the stream is returned.
        /// </summary>
        public string Get(string url)
        {
            var uri = new Uri(url);
            using var client = new TcpClient(uri.Host, uri.Port);
            var baseStream = client.GetStream();
               
            // 1. 创建 TLS 客户端
            var recived = new MemoryStream();
            // The handshake runs inside Connect, and only after it returns can Stream carry
            // encrypted reads and writes.
            var tlsClientProtocol = new TlsClientProtocol(baseStream);
                var tlsClient = new MyTlsClient(new BcTlsCrypto(), uri.Host);
                tlsClientProtocol.Connect(tlsClient);
                using var tlsStream = tlsClientProtocol.Stream;
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"GET  {uri.PathAndQuery} HTTP/1.1");
                sb.AppendLine("Host: " + uri.Host);
                // Connection: close makes the server end the connection after its response, which
                // is what lets ReadToEnd below finish instead of waiting for more data.
                sb.AppendLine("Connection: close");

                sb.AppendLine(); // HTTP 头和内容之间空行
                var request = Encoding.UTF8.GetBytes(sb.ToString());
                tlsStream.Write(request, 0, request.Length);

                // 4. 读取响应内容
                using var reader = new StreamReader(tlsStream, Encoding.UTF8);
                // The status test is a substring match on the whole status line, so "200" anywhere
                // in it counts as success.
                if (reader.ReadLine().Contains("200"))
                {
                    string line = reader.ReadLine();
                    bool isFound = false;
                    bool isChunked = false;
                    while (line != null)
                    {
                        // A blank or whitespace-only line ends the headers, and isFound records
                        // that the reader now sits at the start of the body.
                        if (string.IsNullOrWhiteSpace(line)) {
                            isFound = true;
                            break;
                        }
                        // Both sides are lowercased, so "Transfer-Encoding: Chunked" and
                        // "transfer-encoding: chunked" both set isChunked.
                        if (line.ToLower().StartsWith("transfer-encoding") && line.ToLower().Contains("chunked"))
                        {
                            isChunked = true;
                        }
                        line = reader.ReadLine();
                    }

                    if (isFound)
                    {
                        if (isChunked)
                        {
                            return ReadChunkedBody(reader);
                        }
                    }

                    // Reached for non-chunked bodies, and also when the stream ended inside the
                    // headers, where ReadToEnd then yields an empty string.
                    return reader.ReadToEnd();
                }
                else
                {
                    return String.Empty;
                }
        }

        /// <summary>
        /// Sends content as a UTF-8 JSON body and returns the response text from the first
        /// "{\"code\":" onward, dropping anything before it.
        /// </summary>
        public string Post(string url, string content)
        {
            var uri = new Uri(url);
            using var client = new TcpClient(uri.Host, uri.Port);
            var recived = new MemoryStream();
            var tlsClientProtocol = new TlsClientProtocol(client.GetStream());
            var tlsClient = new MyTlsClient(new BcTlsCrypto(), uri.Host);
            tlsClientProtocol.Connect(tlsClient);
            using var tlsStream = tlsClientProtocol.Stream;
            // HTTP 请求体
            var requestBody = Encoding.UTF8.GetBytes(content);
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"POST  {uri.PathAndQuery} HTTP/1.1");
                sb.AppendLine("Host: " + uri.Host);
                sb.AppendLine("Content-Type: application/json");
                // Content-Length counts UTF-8 bytes, not characters: {"a":"é"} has 9 characters
                // but 10 bytes.
                sb.AppendLine("Content-Length: " + requestBody.Length);
                sb.AppendLine("Connection: close");
                sb.AppendLine(); // HTTP 头和内容之间空行
                var request = Encoding.UTF8.GetBytes(sb.ToString());
                // Headers and body go out as two writes on one TLS stream; the announced length
                // tells the server where the body ends.
                tlsStream.Write(request, 0, request.Length);
                tlsStream.Write(requestBody, 0, requestBody.Length);
                using var reader = new StreamReader(tlsStream, Encoding.UTF8);
                if (reader.ReadLine().Contains("200"))
                {
                    //读取response数据
                    var response = new System.Text.StringBuilder();
                    string line = reader.ReadLine();
                    bool isFound = false;
                    while (line != null)
                    {
                        // Only an empty line ends the headers here. Earlier lines are collected
                        // into response so that the chunked test below can search them.
                        if (line.Length == 0)
                        {
                            isFound = true;
                            break;
                        }
                        else
                        {
                            response.AppendLine(line);
                        }
                        line = reader.ReadLine();
                    }

                    if (isFound)
                    {
                        // Lowercasing and stripping spaces first lets "Transfer-Encoding :
                        // chunked" match as well.
                        var value = response.ToString().ToLower().Replace(" ", "").Contains("transfer-encoding:chunked") ? ReadChunkedBody(reader) : reader.ReadToEnd();
                        // With no such marker, control falls to the final ReadToEnd, which returns
                        // only what is still unread, not the body examined here.
                        var index = value.IndexOf("{\"code\":");
                        if (index >= 0)
                        {
                            return value.Substring(index);
                        }
                    }
                }
                else
                {
                    return String.Empty;
                }
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Same flow as Post, but content is written unchanged as
        /// application/x-www-form-urlencoded, so any form encoding is up to the caller.
        /// </summary>
        public string PostEx(string url, string content)
        {
            var uri = new Uri(url);
            using var client = new TcpClient(uri.Host, uri.Port);
            var recived = new MemoryStream();
            var tlsClientProtocol = new TlsClientProtocol(client.GetStream());
            var tlsClient = new MyTlsClient(new BcTlsCrypto(), uri.Host);
            tlsClientProtocol.Connect(tlsClient);
            using var tlsStream = tlsClientProtocol.Stream;
            // HTTP 请求体
            var requestBody = Encoding.UTF8.GetBytes(content);
             var sb = new System.Text.StringBuilder();
                sb.AppendLine($"POST  {uri.PathAndQuery} HTTP/1.1");
                sb.AppendLine("Host: " + uri.Host);
                sb.AppendLine("Content-Type: application/x-www-form-urlencoded");
                sb.AppendLine("Content-Length: " + requestBody.Length);
                sb.AppendLine("Connection: close");
                sb.AppendLine(); // HTTP 头和内容之间空行
                var request = Encoding.UTF8.GetBytes(sb.ToString());
                tlsStream.Write(request, 0, request.Length);
                tlsStream.Write(requestBody, 0, requestBody.Length);
                using var reader = new StreamReader(tlsStream, Encoding.UTF8);
                if (reader.ReadLine().Contains("200"))
                {
                    //读取response数据
                    var response = new System.Text.StringBuilder();
                    string line = reader.ReadLine();
                    bool isFound = false;
                    while (line != null)
                    {
                        if (line.Length == 0)
                        {
                            isFound = true;
                            break;
                        }
                        else
                        {
                            response.AppendLine(line);
                        }
                        line = reader.ReadLine();
                    }

                    if (isFound)
                    {
                        var value = response.ToString().ToLower().Replace(" ", "").Contains("transfer-encoding:chunked") ? ReadChunkedBody(reader) : reader.ReadToEnd();
                        // The same "{\"code\":" trim as in Post applies, so form posts also return
                        // text starting at that marker.
                        var index = value.IndexOf("{\"code\":");
                        if (index >= 0)
                        {
                            return value.Substring(index);
                        }
                    }
                }
                else
                {
                    return String.Empty;
                }
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Reads the whole response, headers and body, into a MemoryStream, then takes the last
        /// Content-Length bytes of that buffer as the file. For a 5,000-byte response with
        /// "Content-Length: 4000", bytes 1,000 to 4,999 are written. Any other outcome throws
        /// WebException.
        /// </summary>
        public void DownloadFile(string url,string localFileName)
        {
            var uri = new Uri(url);
            using var client = new TcpClient(uri.Host, uri.Port);
            var recived = new MemoryStream();
            var tlsClientProtocol = new TlsClientProtocol(client.GetStream());
            var tlsClient = new MyTlsClient(new BcTlsCrypto(), uri.Host);
            tlsClientProtocol.Connect(tlsClient);
            using var tlsStream = tlsClientProtocol.Stream;
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"GET  {uri.PathAndQuery} HTTP/1.1");
                sb.AppendLine("Host: " + uri.Host);
                sb.AppendLine("Connection: close");
                sb.AppendLine(); // HTTP 头和内容之间空行
                var request = Encoding.UTF8.GetBytes(sb.ToString());
                tlsStream.Write(request, 0, request.Length);
                // 读取 HTTP 响应
                var buffer = new byte[1024];
                // The loop stops only when Read returns 0, which depends on the server closing the
                // connection as Connection: close asks.
                int readBytes = tlsStream.Read(buffer, 0, buffer.Length);
                using (MemoryStream ms = new MemoryStream())
                {
                    while (readBytes > 0)
                    {
                        ms.Write(buffer, 0, readBytes);
                        readBytes = tlsStream.Read(buffer, 0, buffer.Length);
                    }
                    ms.Seek(0, SeekOrigin.Begin);
                    // The reader is used only to find the status line and Content-Length. File
                    // bytes are copied straight from ms after a fresh Seek, so text decoding never
                    // touches them.
                    using (StreamReader reader = new StreamReader(ms))
                    {
                        string line = reader.ReadLine();
                        if (line.Contains("200"))
                        {

                            while (line != null)
                            {
                                line = reader.ReadLine();
                                // Only these two spellings of the header name match. A chunked
                                // response has none, so the loop runs out and the exception below
                                // is thrown.
                                if (line != null && (line.StartsWith("Content-Length") || line.StartsWith("content-length")))
                                {
                                    int length = 0;
                                    // TryParse accepts the leading space after the colon. An
                                    // unparsable or zero value leaves length at 0 and breaks out
                                    // to the exception.
                                    int.TryParse(line.Split(':')[1], out length);
                                    if (length <= 0)
                                        break;
                                    // Counting back from the end works because the body is the
                                    // last thing in the buffer, so the header/body boundary never
                                    // has to be located.
                                    long offset = ms.Length - length;
                                    ms.Seek(offset, SeekOrigin.Begin);
                                    using FileStream fs = File.Create(localFileName);
                                    byte[] bytes = new byte[length];
                                    readBytes = ms.Read(bytes, 0, length);
                                    fs.Write(bytes, 0, length);
                                    fs.Close();
                                    return;
                                }
                            }

                        }
                        // An error status or a body of no known length: no file is written.
                        throw new System.Net.WebException("The download failed: " + url);
                    }
                }
                
        }

        /// <summary>
        /// Posts one file as a multipart/form-data field named "file", with the file's name minus
        /// its directory as filename, and returns the response the same way Post does.
        /// </summary>
        public string UploadFile(string url, string localFileName)
        {
            var uri = new Uri(url);
            using var client = new TcpClient(uri.Host, uri.Port);
            var recived = new MemoryStream();
            var tlsClientProtocol = new TlsClientProtocol(client.GetStream());
            var tlsClient = new MyTlsClient(new BcTlsCrypto(), uri.Host);
            tlsClientProtocol.Connect(tlsClient);
            using var tlsStream = tlsClientProtocol.Stream;
            var bytes = File.ReadAllBytes(localFileName);
                var fileInfo = new FileInfo(localFileName);

                var sb = new StringBuilder();
                // A fixed boundary: each part opens with "--" before it, and the body closes with
                // "--" on both sides.
                var boudary = "---------------------8d8e250740f9c21";
                var sbHeader = new StringBuilder();
                sbHeader.AppendLine("--" + boudary);
                sbHeader.AppendLine($"Content-Disposition: form-data; name=\"file\"; filename=\"{fileInfo.Name}\"");
                sbHeader.AppendLine("Content-Type: application/octet-stream");
                sbHeader.AppendLine();
                var sbTail = new StringBuilder();
                // The tail starts with a line break so the closing boundary sits on its own line
                // after the raw file bytes.
                sbTail.AppendLine();
                sbTail.AppendLine("--" + boudary + "--");

                var content = sbHeader.ToString();
                var contentBytes = System.Text.Encoding.UTF8.GetBytes(content);
                var endBytes = System.Text.Encoding.UTF8.GetBytes(sbTail.ToString());

                // Must equal exactly the three pieces written after the headers. For example, a
                // 120-byte part header, a 1,000-byte file and a 40-byte tail give 1160.
                int contentLength = contentBytes.Length + bytes.Length + endBytes.Length;

                // Unlike the other methods, the request line carries the full URL, not just path
                // and query.
                sb.AppendLine($"POST  {url} HTTP/1.1");
                sb.AppendLine("Content-Type: multipart/form-data; boundary=" + boudary);
                if (uri.Port != 80 && uri.Port != 443) {
                    sb.AppendLine("Host: " + uri.Host + ":" + uri.Port);
                } else {
                    sb.AppendLine("Host: " + uri.Host);
                }
                
                sb.AppendLine("Content-Length: " + contentLength);
                sb.AppendLine("Connection: close");
                sb.AppendLine();
                var request = Encoding.UTF8.GetBytes(sb.ToString());

                tlsStream.Write(request, 0, request.Length);

                tlsStream.Write(contentBytes, 0, contentBytes.Length);
                // The whole file was read into memory by ReadAllBytes and goes out in a single
                // write.
                tlsStream.Write(bytes, 0, bytes.Length);
                tlsStream.Write(endBytes, 0, endBytes.Length);

                // 4. 读取响应内容
                using var reader = new StreamReader(tlsStream, Encoding.UTF8);
                if (reader.ReadLine().Contains("200"))
                {
                    //读取response数据
                    var response = new System.Text.StringBuilder();
                    string line = reader.ReadLine();
                    bool isFound = false;
                    while (line != null)
                    {
                        if (line.Length == 0)
                        {
                            isFound = true;
                            break;
                        }
                        else
                        {
                            response.AppendLine(line);
                        }
                        line = reader.ReadLine();
                    }

                    if (isFound)
                    {
                        var value = response.ToString().ToLower().Replace(" ", "").Contains("transfer-encoding:chunked") ? ReadChunkedBody(reader) : reader.ReadToEnd();
                        var index = value.IndexOf("{\"code\":");
                        if (index >= 0)
                        {
                            return value.Substring(index);
                        }
                    }
                }
                else
                {
                    return String.Empty;
                }
                return reader.ReadToEnd();
        }


        /// <summary>
        /// Decodes a chunked body from a reader placed just after the blank header line. Each size
        /// line is read as hex, ignoring extensions after ';'. A size of 0, or a blank or missing
        /// size line, ends the body.
        /// </summary>
        private static string ReadChunkedBody(StreamReader reader)
        {
            var body = new StringBuilder();
            string sizeLine = reader.ReadLine();
            while (!string.IsNullOrWhiteSpace(sizeLine))
            {
                // For "1a;name=x" the part before ';' is "1a", which gives 26. A size that is not
                // valid hex throws FormatException.
                int size = Convert.ToInt32(sizeLine.Split(';')[0].Trim(), 16);
                if (size <= 0)
                {
                    break;
                }
                int read = 0;
                while (read < size)
                {
                    // Chunk sizes count bytes while the reader yields decoded chars, so each
                    // char's UTF-8 length is added: "é" adds 2, an ASCII letter 1. Each half of a
                    // surrogate pair adds 2, so a 4-byte character adds 4.
                    int c = reader.Read();
                    if (c < 0)
                    {
                        // If the stream ends mid-chunk, the text decoded so far is returned.
                        return body.ToString();
                    }
                    char ch = (char)c;
                    body.Append(ch);
                    read += char.IsSurrogate(ch) ? 2 : Encoding.UTF8.GetByteCount(new[] { ch });
                }
                // Skips the line break that ends each chunk's data before the next size line is
                // read.
                reader.ReadLine();
                sizeLine = reader.ReadLine();
            }
            return body.ToString();
        }

        /// <summary>
        /// Nothing to release: each method disposes its own socket, TLS stream and readers through
        /// using declarations.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
