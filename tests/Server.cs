using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FalloutClient.Tests
{
    /// <summary>
    /// The server's side of one client connection, on the loopback address: it writes the
    /// handshake, then the test writes what the client reads and reads what it sends.
    /// </summary>
    sealed class Server : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Task<TcpClient> accepted;
        TcpClient peer;
        public BinaryWriter Out;
        public BinaryReader In;

        /// <summary>
        /// hangUp closes the connection right after the handshake.
        /// </summary>
        public Server(byte[] handshake, bool hangUp = false)
        {
            this.listener.Start();
            this.accepted = Task.Run(() =>
            {
                TcpClient client = this.listener.AcceptTcpClient();
                client.GetStream().Write(handshake, 0, handshake.Length);
                if (hangUp)
                    client.Close();
                return client;
            });
        }

        public static byte[] Handshake(short width, short height, params ushort[] pids)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(width);
            bw.Write(height);
            bw.Write((byte)pids.Length);
            foreach (ushort pid in pids)
                bw.Write(pid);
            return ms.ToArray();
        }

        public string Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port.ToString(); }
        }

        /// <summary>
        /// Takes the client's side of the connection and opens the main window on it, as
        /// Program.Main does.
        /// </summary>
        public MainForm Open(Connection connection)
        {
            this.peer = this.accepted.Result;
            this.peer.GetStream().ReadTimeout = 5000;
            this.Out = new BinaryWriter(this.peer.GetStream());
            this.In = new BinaryReader(this.peer.GetStream());
            MainForm form = new MainForm(connection);
            form.Show();
            return form;
        }

        public int Available
        {
            get { return this.peer.Available; }
        }

        public bool Closed
        {
            get { return this.peer.Client.Poll(0, SelectMode.SelectRead) && this.peer.Available == 0; }
        }

        public void SendScreen(byte[] pixels, Func<int, Color> palette)
        {
            this.Out.Write((byte)DataTypeRecv.Screen);
            this.Out.Write(pixels);
            for (int i = 0; i < 256; i++)
                this.SendColor(palette(i));
        }

        /// <summary>
        /// The eight flags of CompressedPalette: bit j of flag i is entry i*32+j.
        /// </summary>
        public void SendPaletteFlags(params uint[] flags)
        {
            foreach (uint flag in flags)
                this.Out.Write(flag);
        }

        public void SendColor(Color c)
        {
            this.Out.Write(new byte[] { c.R, c.G, c.B, 0 });
        }

        /// <summary>
        /// Pumps the window messages, and with them the main form's timer, until done or a
        /// deadline.
        /// </summary>
        public static void Pump(Func<bool> done, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Raises a control's event through its protected On method, as a user's input would.
        /// </summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Ends with Exit, so that the client closes its side with no read pending.
        /// </summary>
        public void Dispose()
        {
            if (this.peer != null)
            {
                if (!this.Closed)
                    this.Out.Write((byte)DataTypeRecv.Exit);
                Pump(() => this.Closed);
                this.peer.Close();
            }
            else if (this.accepted.IsCompleted)
                this.accepted.Result.Close();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                form.Dispose();
            this.listener.Stop();
        }
    }
}
