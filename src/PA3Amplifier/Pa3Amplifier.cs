/*
 * Finds a PA3 amplifier by listening for UDP broadcasts on port 50674, then mutes or unmutes it
 * through a TCP session on port 23. Scan parses each announcement into the shared static
 * Announcement and sets Ip only when the skin version is compatible. Ip must be set before
 * ConnectAndMute or ConnectAndUnmute, because SendCommand throws InvalidOperationException while
 * it is null or empty. Every command opens a fresh connection, exchanges three messages and closes
 * it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using System.Diagnostics;

namespace TordeZo.BuildingAcoustics.PA3Amplifier
{
    public static class Pa3Amplifier
    {
        public static string Ip { get; private set; }
        /// <summary>
        /// Holds the last parsed announcement even when its skin version was rejected and Ip was
        /// left unchanged.
        /// </summary>
        public static Announcement Announcement = null;

        public static async Task<bool> Scan()
        {
            var attempts = 0;    // detection attempts counter
            var listener = new UdpClient(50674);
            try
            {
                while (attempts < 10)
                {
                    var timer = new Timer(1000); // a timer used in case of no answer from any PA3
                    // Closing the client after a silent second is handled by the
                    // ObjectDisposedException catch below, which ends the whole scan with false
                    // rather than trying again.
                    timer.Elapsed += (sender, args) => listener.Close();
                    timer.Start();
                    var receivedResults = await listener.ReceiveAsync();
                    timer.Stop();

                    if (receivedResults.Buffer.Length>0)
                    {
                        string From = Encoding.ASCII.GetString(receivedResults.Buffer, 0, receivedResults.Buffer.Length);

                        //we do not expect any string before tx110 in the broadcast
                        //Also any string can be attached at the end, we dont need it as well
                        var index = From.IndexOf("tx110", StringComparison.InvariantCulture);
                        if (index >= 0)
                        {
                            var valuable = From.Substring(index);
                            // Raw bytes aligned with valuable, because Encoding.ASCII turns bytes
                            // above 127 into '?', so only this array gives true values for the
                            // serial.
                            var by = receivedResults.Buffer.Skip(index).ToArray();
                            // Accepts only text starting "tx110R" that is at least 42 characters
                            // long with 'Q' at offset 41, so every index read below exists.
                            if ((valuable.Length > 41) && (valuable[41] == 'Q') && (valuable.StartsWith("tx110R")))    //hardware identifier
                            {
                                var announcement = new Announcement();
                                announcement.MAC = valuable.Substring(5, 17);
                                // Each version is three single characters written as their numeric
                                // codes, for example codes 1, 1 and 1 give "1.1.1".
                                announcement.broadcasted_skin = ((int)valuable[33]).ToString() + "." + (int)valuable[34] + "." + (int)valuable[35];
                                announcement.HWVersion = ((int)valuable[22]).ToString() + "." + (int)valuable[23] + "." + (int)valuable[24];
                                announcement.PICVersion = ((int)valuable[25]).ToString() + "." + (int)valuable[26] + "." + (int)valuable[27];
                                // Big-endian 24-bit number, for example bytes 1, 2, 3 give 65536 +
                                // 512 + 3 = 66051.
                                announcement.Serial = by[28] * 65536 + by[29] * 256 + by[30];
                                // Day, month, year from offsets 36, 32 and 31, so codes 15, 6 and
                                // 23 give "15.6.2023".
                                announcement.ProductionDate = (int)valuable[36] + "." + (int)valuable[32] + "." + (2000 + valuable[31]);
                                announcement.Ip = receivedResults.RemoteEndPoint.Address.ToString();
                                Announcement = announcement;

                                // Any other skin leaves Ip as it was and the loop listens for the
                                // next datagram.
                                if (Announcement.broadcasted_skin == "1.1.1") //check if skins version is compatible
                                {
                                    Ip = Announcement.Ip;
                                    return true;
                                }
                            }
                        }
                    }

                    // Always true inside the loop, so each attempt is followed by a 100 ms pause.
                    if (attempts < 10)
                    {
                        await Task.Delay(100);
                    }
                    attempts++;
                }
            }
            catch (ObjectDisposedException)
            {
                Ip = null;
                Trace.WriteLine("PA3 listener closed");
                return false;
            }
            finally
            {
                // Also runs after a successful return, so the port is released in every case.
                listener?.Dispose();
            }

            // Reached after ten datagrams without a compatible announcement; Ip keeps its earlier
            // value.
            return false;
        }

        public static async Task ConnectAndUnmute()
        {
            var result = await SendCommand("l_weighted");
            // Either reply form counts as success.
            if (result != "SHOW_FILTER=1\r\n" && result != "1\r\n")
                throw new Exception("Cannot get amplifier unmuted");
        }

        public static async Task ConnectAndMute()
        {
            var result = await SendCommand("unweighted");
            if (result != "SHOW_FILTER=0\r\n" && result != "0\r\n")
                throw new Exception("Cannot get amplifier muted");
        }
        
        private static async Task<string> SendCommand(string command)
        {
            if (String.IsNullOrEmpty(Ip))
                throw new InvalidOperationException();
                
            var socket = new TcpClient();
            await socket.ConnectAsync(Ip, 23);
            // Reads and discards the greeting sent on connect, before any command is written.
            var result = await ReadResponse(socket);

            var response = result;

            var ns = socket.GetStream();
            var buffer = Encoding.ASCII.GetBytes(command);
            await ns.WriteAsync(buffer, 0, buffer.Length);
            result = await ReadResponse(socket);
            response = result;

            // The reply to this extra line is read but not returned, so the caller sees only the
            // command's reply.
            buffer = Encoding.ASCII.GetBytes("n\r\n");
            await ns.WriteAsync(buffer, 0, buffer.Length);
            result = await ReadResponse(socket);

            socket.Close();
            
            return response;
        }

        private static async Task<string> ReadResponse(TcpClient socket)
        {
            var ns = socket.GetStream();
            var tempBuffer = new byte[4096];
            var messageBuilder = new StringBuilder();
            var decoder = Encoding.ASCII.GetDecoder();
            int count = -1;
            do
            {                
                // The pause before each read gives more of the reply time to arrive, so it often
                // comes in a single chunk.
                await Task.Delay(100);
                count = await ns.ReadAsync(tempBuffer, 0, tempBuffer.Length);
                
                if (count > 0)
                {
                    var characters = new char[decoder.GetCharCount(tempBuffer, 0, count)];
                    decoder.GetChars(tempBuffer, 0, count, characters, 0);
                    messageBuilder.Append(characters);
                    
                    // A chunk ending in '\n' or '\r' ends the reply; a zero count means the remote
                    // side closed the stream.
                    if (tempBuffer[count-1] == '\n' || tempBuffer[count-1] == '\r')
                        break;
                }
            }
            while (count != 0);

            Trace.WriteLine(string.Format("--------{0}", DateTime.Now));
            var result = messageBuilder.ToString();
            Trace.WriteLine(result);

            return result;
        }
    }
}
