// Replacement for the device library MvdsRpc (no registry serves it): one HTTP request to a
// device, GET http://<ip>:<rpc port>/sxrpc/<command>, and its result code.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MvdsRpc.SxRpc
{
    public abstract class SxRpcRequest
    {
        private static volatile int _connectSeconds = 30;
        private static volatile int _receiveSeconds = 30;

        public NodeInfo Node { get; }
        public SxRpcCommand CommandId { get; }
        public SxRpcResultCode ResultCode { get; internal set; }

        internal SxRpcRequest(NodeInfo node, SxRpcCommand commandId)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
            CommandId = commandId;
        }

        /// <summary>
        /// Used by every request from then on. connectSeconds covers connecting and waiting for
        /// the answer's head, receiveSeconds each read of its body.
        /// </summary>
        public static void SetDefaultTimeout(int connectSeconds, int receiveSeconds)
        {
            _connectSeconds = Math.Max(1, connectSeconds);
            _receiveSeconds = Math.Max(1, receiveSeconds);
        }

        /// <summary>
        /// "?name=value..." appended to the path, or null. Read when the request is sent.
        /// </summary>
        internal virtual string Query => null;

        /// <summary>
        /// Takes a 200 answer's body; false makes the result InvalidResponse.
        /// </summary>
        internal virtual bool OnSuccess(string body) => true;

        /// <summary>
        /// Called after ResultCode became Success, to raise the request's own events.
        /// </summary>
        internal virtual void OnCompleted()
        {
        }

        /// <summary>
        /// Sends the request, sets ResultCode and returns it. Never throws.
        /// </summary>
        internal SxRpcResultCode Execute()
        {
            ResultCode = Send();
            if (ResultCode == SxRpcResultCode.Success)
            {
                try
                {
                    OnCompleted();
                }
                catch (Exception e)
                {
                    Console.WriteLine(CommandId + ": " + e.Message);
                }
            }
            return ResultCode;
        }

        private SxRpcResultCode Send()
        {
            HttpWebRequest request = null;
            try
            {
                var host = Node.IpAddress.AddressFamily == AddressFamily.InterNetworkV6
                    ? "[" + Node.IpAddress + "]"
                    : Node.IpAddress.ToString();
                var url = "http://" + host + ":" + Wire.RpcPort + "/sxrpc/" + CommandId + (Query ?? string.Empty);

                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Proxy = null;
                // A connection group of its own, closed below: a request that timed out must not
                // keep one of the few connections allowed to that device.
                request.ConnectionGroupName = Guid.NewGuid().ToString();
                request.KeepAlive = false;
                request.AllowAutoRedirect = false;
                request.Timeout = _connectSeconds * 1000;
                request.ReadWriteTimeout = _receiveSeconds * 1000;
                var credentials = Encoding.UTF8.GetBytes("admin:" + (Node.AuthPassword ?? string.Empty));
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(credentials);

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK) return SxRpcResultCode.InvalidResponse;

                    string body;
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    return OnSuccess(body) ? SxRpcResultCode.Success : SxRpcResultCode.InvalidResponse;
                }
            }
            catch (WebException e)
            {
                if (e.Response is HttpWebResponse response)
                {
                    using (response)
                    {
                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized: return SxRpcResultCode.AuthFailed;
                            case HttpStatusCode.Conflict: return SxRpcResultCode.Rejected;
                            default: return SxRpcResultCode.InvalidResponse;
                        }
                    }
                }
                return e.Status == WebExceptionStatus.Timeout ? SxRpcResultCode.Timeout : SxRpcResultCode.ConnectionFailed;
            }
            catch (IOException e)
            {
                // A body read that failed or timed out.
                return IsTimeout(e) ? SxRpcResultCode.Timeout : SxRpcResultCode.ConnectionFailed;
            }
            catch (Exception)
            {
                return SxRpcResultCode.InvalidResponse;
            }
            finally
            {
                request?.ServicePoint.CloseConnectionGroup(request.ConnectionGroupName);
            }
        }

        private static bool IsTimeout(Exception e)
        {
            for (; e != null; e = e.InnerException)
            {
                if (e is WebException we && we.Status == WebExceptionStatus.Timeout) return true;
                if (e is SocketException se && se.SocketErrorCode == SocketError.TimedOut) return true;
            }
            return false;
        }
    }
}
