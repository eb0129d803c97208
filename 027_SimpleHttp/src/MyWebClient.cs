/*
 * Performs single HTTPS requests over raw sockets: every method opens a TCP connection, runs a
 * BouncyCastle TLS handshake whose server certificate MyTlsClient checks against the URL's host,
 * writes a hand-built HTTP/1.1 request with "Connection: close", and parses the response itself.
 * Get decodes plain or chunked bodies; Post, PostEx and UploadFile share one response routine that
 * returns the text from the first {"code": onward; DownloadFile buffers the whole response and
 * saves the body to disk. No state is kept between calls, so each request pays for a new
 * connection and handshake. A status line without "200" raises an exception carrying that line.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;

namespace SimpleHttp
{
    public class MyWebClient
    {
        /// <summary>
        /// Returns the body of a GET as a string. Reading to the end of the stream marks the end of
        /// a non-chunked body, because the request asks the server to close the connection. Chunked
        /// bodies are decoded by hand below.
        /// </summary>
        public string Get(string url)
        {
            Uri uri = new Uri(url);
            // The TcpClient owns the socket, and the TLS protocol writes through its network
            // stream, so it must outlive every read below.
            using (var tcp = new TcpClient(uri.Host, uri.Port))
            {
                MyTlsClient bouncyTls = new MyTlsClient(uri.Host);
                SecureRandom rs = new SecureRandom();
                // Connect blocks until the handshake finishes. MyTlsAuthentication throws during
                // it if the chain or host name fails, so no request bytes reach a server that
                // failed that check.
                TlsClientProtocol protocol = new TlsClientProtocol(tcp.GetStream(), rs);
                protocol.Connect(bouncyTls);

                // protocol.Stream carries the decrypted application data in both directions.
                using (var stream = protocol.Stream)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(string.Format("GET  {0} HTTP/1.1", uri.PathAndQuery));
                    sb.AppendLine("Host: " + uri.Host);
                    sb.AppendLine("Connection: close");
                    // The empty line ends the header block; without it the server would keep
                    // waiting for more headers.
                    sb.AppendLine();
                    byte[] output = Encoding.UTF8.GetBytes(sb.ToString());

                    stream.Write(output, 0, output.Length);

                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string line = reader.ReadLine();
                        // Any status line that contains "200" counts as success, for example
                        // "HTTP/1.1 200 OK"; every other status throws below.
                        if (line.Contains("200"))
                        {
                            string header = reader.ReadLine();
                            bool recvHeader = false;
                            bool chunked = false;
                            while (header != null)
                            {
                                // A blank line separates the headers from the body. Only once it
                                // has been seen is the body read; otherwise whatever is left is
                                // returned at the end, which is nothing once the stream has ended.
                                if (string.IsNullOrWhiteSpace(header))
                                {
                                    recvHeader = true;
                                    break;
                                }
                                // Lowering the line makes the match case-insensitive, so
                                // "Transfer-Encoding: chunked" and "transfer-encoding: Chunked"
                                // both select chunk decoding.
                                if (header.ToLower().StartsWith("transfer-encoding") && header.ToLower().Contains("chunked"))
                                {
                                    chunked = true;
                                }
                                header = reader.ReadLine();
                            }
                            if (recvHeader)
                            {
                                if (!chunked)
                                {
                                    // With Connection: close the body runs to the end of the
                                    // stream, so no Content-Length is needed.
                                    return reader.ReadToEnd();
                                }
                                StringBuilder sbData = new StringBuilder();
                                string datalen = reader.ReadLine();
                                while (datalen != null)
                                {
                                    // A chunk-size line is hex, optionally followed by
                                    // ";extensions": "1a;name=x" gives 26 bytes. A size of 0 marks
                                    // the last chunk, and any trailers after it are not read.
                                    int size = Convert.ToInt32(datalen.Split(';')[0].Trim(), 16);
                                    if (size == 0)
                                    {
                                        break;
                                    }
                                    while (size > 0)
                                    {
                                        // Reading stops early if the stream ends in the middle of
                                        // a chunk.
                                        int c = reader.Read();
                                        if (c < 0)
                                        {
                                            break;
                                        }
                                        // The size counts bytes, but the reader yields decoded
                                        // chars, so each char is charged its UTF-8 length: "é"
                                        // (0xE9) costs 2 and "€" (0x20AC) costs 3. A surrogate
                                        // pair costs 4 on its high half and 0 on its low half.
                                        size -= c < 0x80 ? 1 : c < 0x800 ? 2 : char.IsHighSurrogate((char)c) ? 4 : char.IsLowSurrogate((char)c) ? 0 : 3;
                                        sbData.Append((char)c);
                                    }
                                    // Consumes the CRLF that ends the chunk data before the next
                                    // size line is read.
                                    reader.ReadLine();
                                    datalen = reader.ReadLine();
                                }
                                return sbData.ToString();
                            }


                        }
                        else
                        {
                            throw new Exception("HttpError:" + line);
                        }

                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Sends content as a JSON body and returns the response text from the first {"code":
        /// onward. Content-Length is the UTF-8 byte count, not the char count, so "é" counts 2.
        /// </summary>
        public string Post(string url, string content)
        {
            Uri uri = new Uri(url);
            using (var tcp = new TcpClient(uri.Host, uri.Port))
            {
                MyTlsClient bouncyTls = new MyTlsClient(uri.Host);
                SecureRandom rs = new SecureRandom();
                TlsClientProtocol protocol = new TlsClientProtocol(tcp.GetStream(), rs);
                protocol.Connect(bouncyTls);

                using (var stream = protocol.Stream)
                {
                    byte[] data = Encoding.UTF8.GetBytes(content);
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(string.Format("POST  {0} HTTP/1.1", uri.PathAndQuery));
                    sb.AppendLine("Host: " + uri.Host);
                    sb.AppendLine("Content-Type: application/json");
                    sb.AppendLine("Content-Length: " + data.Length);
                    sb.AppendLine("Connection: close");
                    sb.AppendLine();
                    byte[] output = Encoding.UTF8.GetBytes(sb.ToString());

                    stream.Write(output, 0, output.Length);
                    // The body bytes follow the header block directly on the same stream.
                    stream.Write(data, 0, data.Length);

                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string line = reader.ReadLine();
                        if (line.Contains("200"))
                        {
                            StringBuilder sbData = new StringBuilder();
                            string header = reader.ReadLine();
                            bool foundTail = false;
                            // Collects every line after the status line, headers and chunk-size
                            // lines included, until a line that is exactly "0", the size line of
                            // the terminating chunk. A response without such a line runs this loop
                            // to the end of the stream.
                            while (header != null)
                            {

                                if (header == "0")
                                {
                                    foundTail = true;
                                    break;
                                }
                                sbData.AppendLine(header);
                                header = reader.ReadLine();
                            }

                            if (foundTail)
                            {
                                string jsonString = sbData.ToString();
                                // The JSON is found by searching for its opening text rather than
                                // by parsing headers, so everything before it is dropped. For
                                // example, the lines "Content-Type: ...", "", "2a",
                                // "{"code":0,...}" yield the text from "{"code":" to the end, with
                                // a trailing newline.
                                int start = jsonString.IndexOf("{\"code\":");
                                if (start >= 0)
                                {
                                    string jsonResult = jsonString.Substring(start);
                                    return jsonResult;
                                }
                            }
                        }
                        else
                        {
                            throw new Exception("HttpError:" + line);
                        }

                        // Reached when no "0" line was seen or no {"code": text was found. In the
                        // first case the stream is already at its end, so this returns an empty
                        // string.
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as Post, but the body is labelled application/x-www-form-urlencoded. Content
        /// is sent as given, with no encoding applied, so it must already be in
        /// name=value&amp;name=value form.
        /// </summary>
        public string PostEx(string url, string content)
        {
            Uri uri = new Uri(url);
            using (var tcp = new TcpClient(uri.Host, uri.Port))
            {
                MyTlsClient bouncyTls = new MyTlsClient(uri.Host);
                SecureRandom rs = new SecureRandom();
                TlsClientProtocol protocol = new TlsClientProtocol(tcp.GetStream(), rs);
                protocol.Connect(bouncyTls);

                using (var stream = protocol.Stream)
                {
                    byte[] data = Encoding.UTF8.GetBytes(content);
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(string.Format("POST  {0} HTTP/1.1", uri.PathAndQuery));
                    sb.AppendLine("Host: " + uri.Host);
                    sb.AppendLine("Content-Type: application/x-www-form-urlencoded");
                    sb.AppendLine("Content-Length: " + data.Length);
                    sb.AppendLine("Connection: close");
                    sb.AppendLine();
                    byte[] output = Encoding.UTF8.GetBytes(sb.ToString());

                    stream.Write(output, 0, output.Length);
                    stream.Write(data, 0, data.Length);

                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        string line = reader.ReadLine();
                        // The response handling is identical to Post.
                        if (line.Contains("200"))
                        {
                            StringBuilder sbData = new StringBuilder();
                            string header = reader.ReadLine();
                            bool foundTail = false;
                            while (header != null)
                            {

                                if (header == "0")
                                {
                                    foundTail = true;
                                    break;
                                }
                                sbData.AppendLine(header);
                                header = reader.ReadLine();
                            }

                            if (foundTail)
                            {
                                string jsonString = sbData.ToString();
                                int start = jsonString.IndexOf("{\"code\":");
                                if (start >= 0)
                                {
                                    string jsonResult = jsonString.Substring(start);
                                    return jsonResult;
                                }
                            }
                        }
                        else
                        {
                            throw new Exception("HttpError:" + line);
                        }

                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the body of a GET to localFileName. The whole response, headers included, is first
        /// copied into memory, and then the headers are scanned from that copy for Content-Length.
        /// </summary>
        public void DownloadFile(string url, string localFileName)
        {
            Uri uri = new Uri(url);
            using (var tcp = new TcpClient(uri.Host, uri.Port))
            {
                MyTlsClient bouncyTls = new MyTlsClient(uri.Host);
                SecureRandom rs = new SecureRandom();
                TlsClientProtocol protocol = new TlsClientProtocol(tcp.GetStream(), rs);
                protocol.Connect(bouncyTls);

                using (var stream = protocol.Stream)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(string.Format("GET  {0} HTTP/1.1", uri.PathAndQuery));
                    sb.AppendLine("Host: " + uri.Host);
                    sb.AppendLine("Connection: close");
                    sb.AppendLine();
                    byte[] output = Encoding.UTF8.GetBytes(sb.ToString());

                    stream.Write(output, 0, output.Length);


                    // Reads until Read returns 0, which happens when the server closes the
                    // connection as requested.
                    byte[] inputBuffer = new byte[1024];
                    int read = stream.Read(inputBuffer, 0, inputBuffer.Length);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        while (read > 0)
                        {
                            ms.Write(inputBuffer, 0, read);


                            read = stream.Read(inputBuffer, 0, inputBuffer.Length);
                        }

                        // Rewinds so the StreamReader parses the buffered status line and headers
                        // from the start.
                        ms.Seek(0, SeekOrigin.Begin);

                        using (StreamReader reader = new StreamReader(ms))
                        {
                            string line = reader.ReadLine();
                            if (line.Contains("200"))
                            {

                                while (line != null)
                                {

                                    line = reader.ReadLine();
                                    // Only the exact spellings "Content-Length" and
                                    // "content-length" are recognised; a response without either
                                    // reaches the exception below.
                                    if (line != null && (line.StartsWith("Content-Length") || line.StartsWith("content-length")))
                                    {
                                        int contentLength = 0;
                                        // The value after the colon is parsed. int.TryParse
                                        // tolerates the leading space, and an unparsable value
                                        // leaves 0, which skips the write.
                                        int.TryParse(line.Split(':')[1], out contentLength);
                                        if (contentLength > 0)
                                        {
                                            // The body is taken as the last contentLength bytes of
                                            // the buffer rather than located by finding the blank
                                            // line: a 1,300-byte response with Content-Length 1000
                                            // yields the bytes from offset 300. Seeking the
                                            // MemoryStream directly also skips past whatever the
                                            // StreamReader has buffered.
                                            long m = ms.Length - contentLength;
                                            ms.Seek(m, SeekOrigin.Begin);
                                            using (FileStream fs = System.IO.File.Create(localFileName))
                                            {
                                                byte[] bytes = new byte[contentLength];
                                                read = ms.Read(bytes, 0, contentLength);
                                                fs.Write(bytes, 0, contentLength);
                                                fs.Close();
                                            }
                                            return;
                                        }


                                        // A zero or unparsable length stops the header scan.
                                        break;
                                    }
                                }
                            }
                            // An error status or a body of no known length: no file is written.
                            throw new System.Net.WebException("The download failed: " + url);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends localFileName as a single multipart/form-data part named "file" and returns the
        /// response text as Post does. The whole file is read into memory first.
        /// </summary>
        public string UploadFile(string url, string localFileName)
        {
            Uri uri = new Uri(url);
            using (var tcp = new TcpClient(uri.Host, uri.Port))
            {
                SecureRandom rs = new SecureRandom();
                MyTlsClient bouncyTls = new MyTlsClient(uri.Host);
                TlsClientProtocol protocol = new TlsClientProtocol(tcp.GetStream(), rs);
                protocol.Connect(bouncyTls);

                using (var stream = protocol.Stream)
                {

                    byte[] data = File.ReadAllBytes(localFileName);
                    FileInfo fileinfo = new FileInfo(localFileName);

                    StringBuilder sb = new StringBuilder();
                    // The boundary must not occur in the file bytes, since the server splits the
                    // parts wherever it appears.
                    string boundary = "---------------------8d8e250740f9c21";
                    StringBuilder sbHeader = new StringBuilder();
                    sbHeader.AppendLine("--" + boundary);
                    sbHeader.AppendLine(string.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"", fileinfo.Name));
                    sbHeader.AppendLine("Content-Type: application/octet-stream");
                    sbHeader.AppendLine();

                    // The tail's leading newline ends the file part before the closing boundary,
                    // which carries the trailing "--".
                    StringBuilder sbTail = new StringBuilder();
                    sbTail.AppendLine();
                    sbTail.AppendLine("--" + boundary + "--");

                    string retHeader = sbHeader.ToString();
                    byte[] bodyHeader = Encoding.UTF8.GetBytes(retHeader);
                    byte[] bodyTail = Encoding.UTF8.GetBytes(sbTail.ToString());

                    // Content-Length covers the three body pieces in bytes: a 96-byte part header,
                    // a 1,000-byte file and a 45-byte tail give 1141.
                    int contentLength = bodyHeader.Length + data.Length + bodyTail.Length;

                    // The request target here is the full URL rather than PathAndQuery.
                    sb.AppendLine(string.Format("POST  {0} HTTP/1.1", url));
                    sb.AppendLine("Content-Type: multipart/form-data; boundary=" + boundary);
                    if (uri.Port != 80 || uri.Port != 443)
                    {
                        sb.AppendLine("Host: " + uri.Host + ":" + uri.Port);
                    }
                    else
                    {
                        sb.AppendLine("Host: " + uri.Host);
                    }
                    sb.AppendLine("Content-Length: " + contentLength);
                    sb.AppendLine("Connection: close");
                    sb.AppendLine();
                    byte[] output = Encoding.UTF8.GetBytes(sb.ToString());

                    // The four writes must follow this order: request headers, part header, file
                    // bytes, closing boundary.
                    stream.Write(output, 0, output.Length);
                    stream.Write(bodyHeader, 0, bodyHeader.Length);
                    stream.Write(data, 0, data.Length);
                    stream.Write(bodyTail, 0, bodyTail.Length);

                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        // The response is read exactly as in Post.
                        string line = reader.ReadLine();
                        if (line.Contains("200"))
                        {
                            StringBuilder sbData = new StringBuilder();
                            string header = reader.ReadLine();
                            bool foundTail = false;
                            while (header != null)
                            {

                                if (header == "0")
                                {
                                    foundTail = true;
                                    break;
                                }
                                sbData.AppendLine(header);
                                header = reader.ReadLine();
                            }

                            if (foundTail)
                            {
                                string jsonString = sbData.ToString();
                                int start = jsonString.IndexOf("{\"code\":");
                                if (start >= 0)
                                {
                                    string jsonResult = jsonString.Substring(start);
                                    return jsonResult;
                                }
                            }
                        }
                        else
                        {
                            throw new Exception("HttpError:" + line);
                        }

                        return reader.ReadToEnd();
                    }
                }
            }
        }

    }
}
