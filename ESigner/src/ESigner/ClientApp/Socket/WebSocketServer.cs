/*
 * Runs a hand-built WebSocket server on the loopback interface so a browser page can ask this
 * desktop client to list card terminals, report status, answer pings and pass sign requests to
 * MainController. StartAsync starts a listener and a background accept loop. Each accepted TCP
 * client gets its own task that performs the HTTP upgrade handshake, reads frames into a growing
 * buffer, parses them and dispatches text frames as JSON SocketMessage requests by Type. Replies
 * are serialized with the shared camel-case options and written back as single unmasked text
 * frames on the same stream. The _running flag, set by StartAsync and cleared by Stop, ends both
 * the accept loop and every connection's read loop.
 */
using ESigner.Business.Dtos;
using ESigner.Business.Dtos.Signer;
using ESigner.ClientApp.Helpers;
using ESigner.ClientApp.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace ESigner.ClientApp.Socket
{
    public class WebSocketServer
    {
        private readonly int _port;
        private readonly MainController _mainController;
        /// <summary>
        /// Created anew on each successful StartAsync and stopped by Stop; the background accept
        /// loop reads it.
        /// </summary>
        private TcpListener _tcpListener;
        /// <summary>
        /// Shared flag: the accept loop and every per-connection frame loop test it before each
        /// iteration, so clearing it winds all of them down.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Camel-case naming applies only to properties without an explicit JsonPropertyName.
        /// WriteIndented makes every reply span several lines, and this also shows in the debug
        /// log.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;

        public WebSocketServer(int port, MainController mainController)
        {
            _port = port;
            _mainController = mainController;
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

        /// <summary>
        /// A repeated start returns at once; buttonClicked only decides whether a warning box is
        /// shown for it. Binding to IPAddress.Loopback means only processes on this machine can
        /// connect.
        /// </summary>
        public async Task StartAsync(bool buttonClicked = false)
        {
            if (_running)
            {
                if (buttonClicked)
                {
                    MessageBox.Show("Servis zaten aktif", "Web servis", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }

            _tcpListener = new TcpListener(IPAddress.Loopback, _port);
            _tcpListener.Start();
            _running = true;

            Logger.Info($"WebSocket server started on port: {_port}");

            // The discarded task lets StartAsync return as soon as the listener is up; failures
            // inside the loop are logged there and never reach the caller.
            _ = Task.Run(async () => await AcceptConnectionsAsync());
        }

        private async Task AcceptConnectionsAsync()
        {
            while (_running)
            {
                try
                {
                    var tcpClient = await _tcpListener.AcceptTcpClientAsync();
                    Logger.Info($"New client connected: {tcpClient.Client.RemoteEndPoint}");

                    // Each client runs on its own task, so a connection waiting on a read or a
                    // signing call does not hold up the next accept.
                    _ = Task.Run(async () => await HandleClientAsync(tcpClient));
                }
                catch (Exception ex)
                {
                    // After Stop, the pending accept fails because the listener was stopped; since
                    // _running is already false, that expected failure is not logged as an error.
                    if (_running)
                    {
                        Logger.Error($"Error accepting client connection: {ex.Message}");
                    }
                }
            }
        }

        public void Stop()
        {
            // The flag is cleared before the listener stops so the accept failure that follows is
            // treated as a shutdown. Open connections leave their read loop the next time they
            // check the flag.
            _running = false;
            _tcpListener?.Stop();
            Logger.Info("WebSocket server stopped");
        }

        /// <summary>
        /// Owns the client for its whole life: a refused handshake or any exception ends the
        /// connection, and the finally block always closes both the stream and the TcpClient.
        /// </summary>
        private async Task HandleClientAsync(TcpClient tcpClient)
        {
            NetworkStream stream = null;

            try
            {
                stream = tcpClient.GetStream();

                // Perform WebSocket handshake
                if (!await PerformWebSocketHandshakeAsync(stream))
                {
                    return;
                }

                Logger.Info("WebSocket connection established");

                // Handle WebSocket frames
                await HandleWebSocketFramesAsync(stream);
            }
            catch (Exception ex)
            {
                Logger.Error("Error handling WebSocket client: " + ex.Message);
            }
            finally
            {
                stream?.Close();
                tcpClient?.Close();
                Logger.Debug("WebSocket client disconnected");
            }
        }

        /// <summary>
        /// Treats one read of up to 4096 bytes as the HTTP upgrade request. It rejects the request
        /// when Sec-WebSocket-Key is missing or the Origin is not allowed, and otherwise answers
        /// 101 Switching Protocols. A false return makes the caller close the connection.
        /// </summary>
        private async Task<bool> PerformWebSocketHandshakeAsync(NetworkStream stream)
        {
            var buffer = new byte[4096];
            var bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
            var request = Encoding.UTF8.GetString(buffer, 0, bytesRead);

            Logger.Debug("Received handshake request:\n" + request);

            // Parse WebSocket handshake request
            var webSocketKeyMatch = Regex.Match(request, @"Sec-WebSocket-Key:\s*(.+)");
            if (!webSocketKeyMatch.Success)
            {
                Logger.Error("Invalid WebSocket handshake request - missing Sec-WebSocket-Key");
                return false;
            }

            // A browser names the page's origin; only the sign hub's site and the origins in the
            // settings ("*" for any) may connect.
            var originMatch = Regex.Match(request, @"^Origin:\s*(.+)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // When the header is absent, the value is empty and the check below is skipped because
            // originMatch.Success is false. Trim removes the carriage return that the multiline $
            // leaves in the capture.
            var origin = originMatch.Groups[1].Value.Trim();
            var allowedOrigins = (AppSettings.CurrentSettings.ServiceSettings.AllowedOrigins ?? new string[0])
                .Concat(new[] { new Uri(AppSettings.CurrentSettings.WebSocketUrl).GetLeftPart(UriPartial.Authority) }).ToArray();
            if (originMatch.Success && !allowedOrigins.Contains("*") && !allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
            {
                Logger.Warning("WebSocket handshake refused for origin: " + origin);
                var refusal = Encoding.UTF8.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n");
                await stream.WriteAsync(refusal, 0, refusal.Length);
                return false;
            }

            // The capture runs to the end of the line and includes the carriage return; Trim
            // strips it before hashing, or the accept key would not match what the client
            // computes.
            var webSocketKey = webSocketKeyMatch.Groups[1].Value.Trim();
            var responseKey = GenerateWebSocketAcceptKey(webSocketKey);

            // Send handshake response
            var response = "HTTP/1.1 101 Switching Protocols\r\n" +
                          "Upgrade: websocket\r\n" +
                          "Connection: Upgrade\r\n" +
                          $"Sec-WebSocket-Accept: {responseKey}\r\n" +
                          "\r\n";

            var responseBytes = Encoding.UTF8.GetBytes(response);
            await stream.WriteAsync(responseBytes, 0, responseBytes.Length);

            Logger.Debug("WebSocket handshake completed");
            return true;
        }

        /// <summary>
        /// Computes Sec-WebSocket-Accept as RFC 6455 requires: the client key is joined with the
        /// protocol's fixed GUID, hashed with SHA-1 and Base64-encoded. The client refuses the
        /// upgrade if this value differs.
        /// </summary>
        private string GenerateWebSocketAcceptKey(string webSocketKey)
        {
            var combined = webSocketKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(combined));
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Keeps unparsed bytes in buffer[0..length) across reads. Each read appends to them, and
        /// every complete frame at the front is then parsed, removed and handled in order before
        /// the next read. A zero-byte read or any exception ends the loop, and HandleClientAsync
        /// then closes the connection.
        /// </summary>
        private async Task HandleWebSocketFramesAsync(NetworkStream stream)
        {
            var buffer = new byte[32768]; // Grows when a frame does not fit
            var length = 0;

            while (_running)
            {
                try
                {
                    // A frame may take several reads, and one read may hold several frames, so the
                    // bytes are kept until each whole frame is handled.
                    if (length == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
                    var bytesRead = await stream.ReadAsync(buffer, length, buffer.Length - length);
                    if (bytesRead == 0) break;
                    length += bytesRead;

                    WebSocketFrame frame;
                    while ((frame = ParseWebSocketFrame(buffer, length, out var frameLength)) != null)
                    {
                        // The leftover bytes are shifted to the front before the frame is handled.
                        // For example, with length 20 and an 11-byte frame, the 9 remaining bytes
                        // move to index 0 and length becomes 9.
                        Array.Copy(buffer, frameLength, buffer, 0, length - frameLength);
                        length -= frameLength;
                        await HandleWebSocketFrameAsync(stream, frame);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error reading WebSocket frame: {ex.Message}");
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null with frameLength 0 whenever the buffer does not yet hold a whole frame,
        /// which tells the caller to read more. On success, frameLength is header plus payload; a
        /// masked 5-byte text frame gives 2 + 4 + 5 = 11.
        /// </summary>
        private WebSocketFrame ParseWebSocketFrame(byte[] buffer, int length, out int frameLength)
        {
            frameLength = 0;
            if (length < 2) return null;

            int index = 0;

            // First byte
            var firstByte = buffer[index++];
            var opcode = firstByte & 0x0F;

            // Second byte
            var secondByte = buffer[index++];
            var masked = (secondByte & 0x80) != 0;
            // Values 0 to 125 are the payload size itself; 126 and 127 announce a 16-bit or 64-bit
            // big-endian length in the following bytes.
            var payloadLength = secondByte & 0x7F;

            // Extended payload length
            if (payloadLength == 126)
            {
                if (index + 2 > length) return null;
                // Big-endian 16-bit length: the bytes 0x01 0x2C give 300.
                payloadLength = (buffer[index] << 8) | buffer[index + 1];
                index += 2;
            }
            else if (payloadLength == 127)
            {
                if (index + 8 > length) return null;
                long longLength = 0;
                for (int i = 0; i < 8; i++)
                {
                    longLength = (longLength << 8) | buffer[index + i];
                }
                index += 8;
                if (longLength > int.MaxValue) return null;
                payloadLength = (int)longLength;
            }

            // Masking key
            byte[] maskingKey = null;
            // When the mask bit is set, the four key bytes follow the length fields and must be
            // present before the payload can be located.
            if (masked)
            {
                if (index + 4 > length) return null;
                maskingKey = new byte[4];
                Array.Copy(buffer, index, maskingKey, 0, 4);
                index += 4;
            }

            // Payload
            if (index + payloadLength > length) return null;

            // The payload is copied out so the caller can overwrite the shared buffer once this
            // frame has been removed from it.
            var payload = new byte[payloadLength];
            Array.Copy(buffer, index, payload, 0, payloadLength);
            frameLength = index + payloadLength;

            // Unmask payload if needed
            if (masked && maskingKey != null)
            {
                for (int i = 0; i < payload.Length; i++)
                {
                    // Each byte is XORed with the key byte at its position modulo 4, so payload
                    // byte 5 uses key byte 1.
                    payload[i] ^= maskingKey[i % 4];
                }
            }

            return new WebSocketFrame(opcode, payload);
        }

        /// <summary>
        /// Text frames are decoded as UTF-8 and handled as JSON requests. Pings get a pong echoing
        /// the same payload, and a close frame is only logged. Other opcodes fall through without
        /// any action, and any exception is logged and reported to the client as an ERROR message.
        /// </summary>
        private async Task HandleWebSocketFrameAsync(NetworkStream stream, WebSocketFrame frame)
        {
            try
            {
                // Handle different opcodes according to WebSocket RFC 6455
                switch (frame.Opcode)
                {
                    case 0x1: // Text frame
                        var messageText = Encoding.UTF8.GetString(frame.Payload);
                        Logger.Debug($"Received WebSocket message ({messageText.Length} chars)");
                        await HandleMessageAsync(stream, messageText);
                        break;

                    case 0x8: // Close frame
                        Logger.Debug("Received WebSocket close frame");
                        return;

                    case 0x9: // Ping frame
                        await SendPongAsync(stream, frame.Payload);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error handling WebSocket frame: {ex.Message}");
                await SendErrorMessageAsync(stream, $"Error processing frame: {ex.Message}");
            }
        }



        /// <summary>
        /// Dispatches on the exact, case-sensitive Type string, and an unknown or missing Type gets
        /// an ERROR reply. Invalid JSON, or a literal null that makes the Type access throw, lands
        /// in the catch and is reported back without closing the connection.
        /// </summary>
        private async Task HandleMessageAsync(NetworkStream stream, string message)
        {
            try
            {

                var socketMessage = JsonSerializer.Deserialize<SocketMessage>(message, _jsonOptions);

                switch (socketMessage.Type)
                {
                    case "SIGN_REQUEST":
                        await HandleSignRequestAsync(stream, socketMessage);
                        break;

                    case "GET_TERMINALS":
                        await HandleGetTerminalsAsync(stream, socketMessage);
                        break;

                    case "PING":
                        await HandlePingAsync(stream, socketMessage);
                        break;

                    case "STATUS":
                        await HandleStatusAsync(stream, socketMessage);
                        break;

                    default:
                        await SendErrorMessageAsync(stream, "Unknown message type: " + socketMessage.Type);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error processing message: " + ex.Message);
                await SendErrorMessageAsync(stream, "Error processing message: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a SignParameter from Data and fills a missing PIN and terminal index from
        /// fallbacks. It then runs the signing through MainController, hands the result to
        /// WebSocketHelper, and replies with SIGN_RESPONSE carrying the result and the caller's
        /// RequestId.
        /// </summary>
        private async Task HandleSignRequestAsync(NetworkStream stream, SocketMessage message)
        {
            try
            {
                Logger.Info($"Received sign request with PIN: {!string.IsNullOrEmpty(message.Pin)}");

                // Deserialize SignParameter from message.Data
                SignParameter signParameter;
                try
                {
                    // Data arrives as a JsonElement, so it is turned back into JSON text and
                    // deserialized as a SignParameter. An absent or null data field serializes to
                    // null and yields null, which the check below turns into an error reply.
                    var dataJson = JsonSerializer.Serialize(message.Data, _jsonOptions);
                    Logger.Debug($"SignParameter data JSON length: {dataJson.Length}");
                    signParameter = JsonSerializer.Deserialize<SignParameter>(dataJson, _jsonOptions);

                    if (signParameter == null)
                    {
                        throw new Exception("SignParameter deserialization returned null");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error deserializing SignParameter: " + ex.Message);
                    await SendErrorMessageAsync(stream, $"Failed to deserialize SignParameter: {ex.Message}");
                    return;
                }

               

                // Check PIN: SignParameter first, then message root, then data object
                if (string.IsNullOrEmpty(signParameter.Pin))
                {
                    // Each fallback is used only when the earlier source is null or empty; for
                    // example, an empty pin in SignParameter plus a root-level Pin uses the root
                    // value.
                    if (!string.IsNullOrEmpty(message.Pin))
                    {
                        signParameter.Pin = message.Pin;
                        Logger.Debug($"✓ PIN extracted from message root: YES (length: {signParameter.Pin.Length})");
                    }
                    else
                    {
                        // Check if PIN is in Data object (nested property)
                        Logger.Debug("✗ PIN not found in message root");
                        var dataObj = message.Data;
                        // The lookup needs the exact key pin. GetString throws if that value is
                        // neither a string nor null, and the outer catch then reports a signing
                        // failure.
                        if (dataObj is JsonElement element && element.TryGetProperty("pin", out var pinElement))
                        {
                            signParameter.Pin = pinElement.GetString();
                            Logger.Debug($"✓ PIN extracted from data object: YES (length: {signParameter.Pin?.Length ?? 0})");
                        }
                        else
                        {
                            Logger.Debug("✗ PIN not found in data object either");
                        }
                    }
                }
                else
                {
                    Logger.Debug($"✓ PIN already in SignParameter: YES (length: {signParameter.Pin.Length})");
                }

                // Set terminal index if not already set
                if (!signParameter.TerminalIndex.HasValue)
                {
                    // The terminal index follows the same order: SignParameter, then the message
                    // root, then a terminalIndex key inside Data. GetInt32 throws on a non-integer
                    // value, which ends in a signing-failure reply.
                    if (message.TerminalIndex.HasValue)
                    {
                        signParameter.TerminalIndex = message.TerminalIndex;
                        Logger.Debug($"✓ Terminal index extracted from message: {signParameter.TerminalIndex}");
                    }
                    else
                    {
                        // Check if terminal index is in Data object
                        var dataObj = message.Data;
                        if (dataObj is JsonElement element)
                        {
                            if (element.TryGetProperty("terminalIndex", out var terminalElement))
                            {
                                signParameter.TerminalIndex = terminalElement.GetInt32();
                                Logger.Debug($"✓ Terminal index extracted from data: {signParameter.TerminalIndex}");
                            }
                        }
                    }
                }

                // Final validation and logging
                Logger.Info("=== FINAL SIGN REQUEST PARAMETERS ===");
                Logger.Info("- Digital Key: " + signParameter.DigitKey);
                Logger.Info($"- Sign Type: {signParameter.Type}");
                Logger.Info($"- Request Type: {signParameter.RequestType}");
                Logger.Info($"- Terminal Index: {signParameter.TerminalIndex}");
                Logger.Info($"- Has PIN: {!string.IsNullOrEmpty(signParameter.Pin)}");
                Logger.Info($"- PIN Length: {signParameter.Pin?.Length ?? 0}");
                Logger.Info("=====================================");


                // Process signing through MainController
                var signResult = await _mainController.ProcessSigningRequestAsync(signParameter);
                // The result is serialized with Newtonsoft.Json for WebSocketHelper before this
                // socket gets its reply. If this call throws, the client receives an ERROR message
                // instead of SIGN_RESPONSE.
                await WebSocketHelper.CompleteSignatureAsync(JsonConvert.SerializeObject(signResult));
                // Prepare response
                var response = new SocketMessage
                {
                    Type = "SIGN_RESPONSE",
                    Success = signResult.Success,
                    Message = signResult.Message,
                    Data = signResult.Data,
                    RequestId = message.RequestId
                };

                Logger.Info("Signing result: " + signResult.Message);
                // RequestId is echoed so the page can pair this reply with the request it sent.
                await SendMessageAsync(stream, response);

                Logger.Info($"Sign request completed. Success: {signResult.Success}");
            }
            catch (Exception ex)
            {
                Logger.Error("Error in sign request handler: " + ex.Message);
                Logger.Error(ex.StackTrace);
                await SendErrorMessageAsync(stream, "Signing failed: " + ex.Message);
            }
        }


        /// <summary>
        /// Reports each terminal's index, name, card presence and the info MainController gives for
        /// it, in the order GetAvailableTerminalsAsync returns them. The position in that list is
        /// the index passed to the per-terminal queries. The smart card manager is initialised here
        /// while it is still null.
        /// </summary>
        private async Task HandleGetTerminalsAsync(NetworkStream stream, SocketMessage message)
        {
            try
            {
                Logger.Debug("Getting available terminals...");


                // Initialize smart card manager if needed
                if (_mainController.SmartCardManager == null)
                {
                    await _mainController.InitializeSmartCardManagerAsync();
                }

                var terminals = await _mainController.GetAvailableTerminalsAsync();

                // Get additional info about each terminal
                var terminalInfo = new List<Dictionary<string, object>>();
                for (int i = 0; i < terminals.Count; i++)
                {
                    var cardPresent = await _mainController.IsCardPresentInTerminalAsync(i);
                    var terminalData = new Dictionary<string, object>
                    {
                        ["index"] = i,
                        ["name"] = terminals[i],
                        ["cardPresent"] = cardPresent
                    };

                    var infoResult = await _mainController.GetTerminalInfoAsync(i);
                    terminalData["terminalInfo"] = infoResult;

                    terminalInfo.Add(terminalData);
                }
                var response = new SocketMessage
                {
                    Type = "TERMINALS_RESPONSE",
                    Success = true,
                    Data = terminalInfo,
                    RequestId = message.RequestId
                };

                await SendMessageAsync(stream, response);
                Logger.Info($"Sent terminal information for {terminals.Count} terminals");
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting terminals: " + ex.Message);
                await SendErrorMessageAsync(stream, "Failed to get terminals: " + ex.Message);
            }
        }

        /// <summary>
        /// Answers PING with PONG and the same RequestId without touching MainController, so it
        /// only shows that this server is reading and answering messages.
        /// </summary>
        private async Task HandlePingAsync(NetworkStream stream, SocketMessage message)
        {
            var response = new SocketMessage
            {
                Type = "PONG",
                Success = true,
                Message = "ESigner service is running",
                RequestId = message.RequestId

            };
            await SendMessageAsync(stream, response);
        }

        /// <summary>
        /// Reports a fixed version string, the terminal count and MainController's connection flag.
        /// It has no try/catch of its own, so a failure while listing terminals is reported as an
        /// ERROR by HandleMessageAsync's catch.
        /// </summary>
        private async Task HandleStatusAsync(NetworkStream stream, SocketMessage message)
        {

            var terminals = await _mainController.GetAvailableTerminalsAsync();
            var statusData = new Dictionary<string, object>
            {
                ["version"] = "1.0.0",
                ["terminalsCount"] = terminals.Count,
                ["isConnected"] = _mainController.IsWebSocketConnected
            };

            var response = new SocketMessage
            {
                Type = "STATUS_RESPONSE",
                Success = true,
                Message = "Service is running",
                Data = statusData,
                RequestId = message.RequestId
            };

            await SendMessageAsync(stream, response);
        }

        /// <summary>
        /// Sends the message as one text frame. Serialization or send failures are only logged, so
        /// callers, including every error path, never get an exception from here.
        /// </summary>
        private async Task SendMessageAsync(NetworkStream stream, SocketMessage message)
        {
            try
            {
                var json = JsonSerializer.Serialize(message, _jsonOptions);
                await SendWebSocketTextFrameAsync(stream, json);
                Logger.Debug("Sent WebSocket response: " + json);
            }
            catch (Exception ex)
            {
                Logger.Error("Error sending message: " + ex.Message);
            }
        }

        /// <summary>
        /// Shared by all failure paths; the ERROR message has Success false and carries no
        /// RequestId or Data.
        /// </summary>
        private async Task SendErrorMessageAsync(NetworkStream stream, string errorMessage)
        {
            var error = new SocketMessage
            {
                Type = "ERROR",
                Success = false,
                Message = errorMessage
            };
            await SendMessageAsync(stream, error);
        }

        private async Task SendWebSocketTextFrameAsync(NetworkStream stream, string text)
        {
            var payload = Encoding.UTF8.GetBytes(text);
            await SendWebSocketFrameAsync(stream, 0x1, payload);
        }

        private async Task SendPongAsync(NetworkStream stream, byte[] payload)
        {
            await SendWebSocketFrameAsync(stream, 0xA, payload);
        }

        /// <summary>
        /// Writes one complete frame with FIN set and no mask, since frames from server to client
        /// are sent unmasked. The length takes the shortest form: under 126 in the second byte,
        /// under 65536 as 126 plus two bytes (300 gives 126, 0x01, 0x2C), otherwise 127 plus eight
        /// bytes (70000 gives 00 00 00 00 00 01 11 70). The frame is built in memory so it goes out
        /// in one write followed by a flush.
        /// </summary>
        private async Task SendWebSocketFrameAsync(NetworkStream stream, int opcode, byte[] payload)
        {
            using (var frame = new MemoryStream())
            {
                // FIN=1, opcode
                frame.WriteByte((byte)(0x80 | opcode));

                // Payload length
                if (payload.Length < 126)
                {
                    frame.WriteByte((byte)payload.Length);
                }
                else if (payload.Length < 65536)
                {
                    frame.WriteByte(126);
                    frame.WriteByte((byte)(payload.Length >> 8));
                    frame.WriteByte((byte)(payload.Length & 0xFF));
                }
                else
                {
                    // 64-bit length, most significant byte first
                    frame.WriteByte(127);
                    for (int shift = 56; shift >= 0; shift -= 8)
                        frame.WriteByte((byte)((long)payload.Length >> shift));
                }

                // Payload
                frame.Write(payload, 0, payload.Length);

                var frameBytes = frame.ToArray();
                await stream.WriteAsync(frameBytes, 0, frameBytes.Length);
                await stream.FlushAsync();
            }
        }

        /// <summary>
        /// Parsed frame: the opcode from the low four bits of the first byte and the already
        /// unmasked payload.
        /// </summary>
        private class WebSocketFrame
        {
            public int Opcode { get; }
            public byte[] Payload { get; }

            public WebSocketFrame(int opcode, byte[] payload)
            {
                Opcode = opcode;
                Payload = payload;
            }
        }
    }
}
