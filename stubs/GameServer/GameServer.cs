// A stand-in for the game's server, written only from what the client reads and sends. It keeps
// one picture, one palette and which client holds which character; it is not the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        const int Width = 640;
        const int Height = 480;
        const byte MarkColour = 255;

        // Wire codes, as the client's DataTypeRecv and DataTypeSend give them.
        const byte Screen = 0, BeginTurn = 1, EndTurn = 2, CharTaken = 3, CharAvail = 4,
            CompressedScreen = 5, CompressedPalette = 6, Exit = 254;
        static readonly string[] Sent =
            { "Mouse", "LMouseDown", "LMouseUp", "RMouseDown", "RMouseUp", "TakeChar", "ReleaseChar" };

        // Three pids that the client names and one that it doesn't.
        static readonly ushort[] pids = { 62, 160, 97, 0x1234 };
        static readonly NetworkStream[] holders = new NetworkStream[pids.Length];
        static readonly List<NetworkStream> clients = new List<NetworkStream>();
        static readonly byte[] picture = new byte[Width * Height];
        static readonly byte[] palette = new byte[256 * 4];
        static readonly object sync = new object();
        static int clicks;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4244;
            for (int i = 0; i < 256; i++)
            {
                palette[i * 4] = (byte)i;
                palette[i * 4 + 1] = (byte)(i * 3);
                palette[i * 4 + 2] = (byte)(255 - i);
            }
            palette[MarkColour * 4] = palette[MarkColour * 4 + 1] = palette[MarkColour * 4 + 2] = 255;
            Draw();
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on port {0}; type a line to send Exit and stop.", port);
            new Thread(Accept) { IsBackground = true }.Start(listener);
            Console.ReadLine();
            lock (sync)
                SendAll(new byte[] { Exit });
        }

        static void Draw()
        {
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    picture[y * Width + x] = (byte)((x / 32 + y / 32 * 3) % 200);
        }

        static void Accept(object listener)
        {
            while (true)
            {
                TcpClient client = ((TcpListener)listener).AcceptTcpClient();
                new Thread(Serve) { IsBackground = true }.Start(client);
            }
        }

        static void Serve(object tcp)
        {
            NetworkStream stream = ((TcpClient)tcp).GetStream();
            BinaryReader br = new BinaryReader(stream);
            MemoryStream hello = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(hello);
            bw.Write((short)Width);
            bw.Write((short)Height);
            bw.Write((byte)pids.Length);
            foreach (ushort pid in pids)
                bw.Write(pid);
            lock (sync)
            {
                bw.Write(ScreenFrame());
                for (int i = 0; i < pids.Length; i++)
                    if (holders[i] != null)
                        bw.Write(new byte[] { CharTaken, (byte)i });
                Send(stream, hello.ToArray());
                clients.Add(stream);
            }
            try
            {
                while (true)
                {
                    int type = br.ReadByte();
                    if (type == 0)
                    {
                        int x = br.ReadInt16(), y = br.ReadInt16();
                        Console.WriteLine("Mouse {0} {1}", x, y);
                        lock (sync)
                            Mark(x, y);
                    }
                    else if (type == 5 || type == 6)
                    {
                        int index = br.ReadByte();
                        Console.WriteLine("{0} {1}", Sent[type], index);
                        lock (sync)
                            Hold(stream, index, type == 5);
                    }
                    else
                    {
                        Console.WriteLine(type < Sent.Length ? Sent[type] : "Unknown " + type);
                        lock (sync)
                            Click(type);
                    }
                }
            }
            catch (IOException) { }
            lock (sync)
            {
                clients.Remove(stream);
                for (int i = 0; i < pids.Length; i++)
                    if (holders[i] == stream)
                    {
                        holders[i] = null;
                        SendAll(new byte[] { CharAvail, (byte)i });
                    }
            }
            ((TcpClient)tcp).Close();
            Console.WriteLine("A client left.");
        }

        static void Hold(NetworkStream stream, int index, bool take)
        {
            if (index >= pids.Length || holders[index] != (take ? null : stream))
                return;
            holders[index] = take ? stream : null;
            foreach (NetworkStream other in clients)
                if (other != stream)
                    Send(other, new byte[] { take ? CharTaken : CharAvail, (byte)index });
            Send(stream, take ? new byte[] { BeginTurn, (byte)pids[index], (byte)(pids[index] >> 8) }
                : new byte[] { EndTurn });
        }

        static void Click(int type)
        {
            if (type == 1)
            {
                // The mark's colour turns red, green and blue in turn.
                clicks++;
                for (int c = 0; c < 3; c++)
                    palette[MarkColour * 4 + c] = (byte)(clicks % 3 == c ? 255 : 0);
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(CompressedPalette);
                for (int i = 0; i < 8; i++)
                    bw.Write(i == MarkColour / 32 ? 1u << (MarkColour % 32) : 0u);
                bw.Write(palette, MarkColour * 4, 4);
                SendAll(ms.ToArray());
            }
            else if (type == 3)
            {
                Draw();
                SendAll(ScreenFrame());
            }
        }

        static byte[] ScreenFrame()
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(Screen);
            ms.Write(picture, 0, picture.Length);
            ms.Write(palette, 0, palette.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Puts a 3 by 3 mark at (x, y), clipped to the picture, and sends the 32-pixel blocks and
        /// rows that it covers.
        /// </summary>
        static void Mark(int x, int y)
        {
            int x0 = Math.Max(x - 1, 0), x1 = Math.Min(x + 1, Width - 1);
            int y0 = Math.Max(y - 1, 0), y1 = Math.Min(y + 1, Height - 1);
            for (int py = y0; py <= y1; py++)
                for (int px = x0; px <= x1; px++)
                    picture[py * Width + px] = MarkColour;
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(CompressedScreen);
            for (int band = 0; band < Height / 32; band++)
            {
                uint mask = 0, rows = 0;
                for (int col = 0; col < Width / 32; col++)
                    if (x0 <= x1 && col * 32 <= x1 && col * 32 + 31 >= x0)
                        mask |= 1u << col;
                for (int i = 0; i < 32; i++)
                    if (band * 32 + i >= y0 && band * 32 + i <= y1)
                        rows |= 1u << i;
                if (rows == 0)
                    mask = 0;
                bw.Write(mask);
                for (int col = 0; col < Width / 32; col++)
                {
                    if ((mask & (1u << col)) == 0)
                        continue;
                    bw.Write(rows);
                    for (int i = 0; i < 32; i++)
                        if ((rows & (1u << i)) != 0)
                            bw.Write(picture, (band * 32 + i) * Width + col * 32, 32);
                }
            }
            for (int i = 0; i < 8; i++)
                bw.Write(0u);
            SendAll(ms.ToArray());
        }

        static void SendAll(byte[] data)
        {
            foreach (NetworkStream stream in clients)
                Send(stream, data);
        }

        /// <summary>
        /// A client that went away is removed by its own thread when its read fails.
        /// </summary>
        static void Send(NetworkStream stream, byte[] data)
        {
            try
            {
                stream.Write(data, 0, data.Length);
            }
            catch (IOException) { }
        }
    }
}
