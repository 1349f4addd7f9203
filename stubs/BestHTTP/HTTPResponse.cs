// Stand-in for BestHTTP's HTTPResponse: status, headers and body of a finished request.
using System;
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private readonly Dictionary<string, List<string>> headers;
        private string dataAsText;

        public HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data ?? Array.Empty<byte>();
            this.headers = headers ?? new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }

        public int StatusCode { get; }

        public string Message { get; }

        /// <summary>True for 2xx answers and 304.</summary>
        public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;

        public byte[] Data { get; }

        /// <summary>The body decoded as UTF-8 (decoded once).</summary>
        public string DataAsText => dataAsText ??= Encoding.UTF8.GetString(Data);
    }
}
