/*
 * Drives the client against the loopback Server from Server.cs: each test builds a Server from a
 * handshake, lets the client connect, then writes wire messages through server.Out and reads what
 * the client sends through server.In. Server.Pump runs the window message loop until the UI shows
 * the expected effect or a deadline passes. The tests share the settings file at SavePath,
 * Application.OpenForms and the real Cursor.Position, so the assembly attribute below runs them
 * one at a time. Server.Dispose sends Exit, waits for the close and disposes every open form,
 * which helpers such as CharList rely on before the next test starts.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FalloutClient.Tests
{
    public class ClientTests
    {
        /// <summary>
        /// Read by reflection from a non-public static field, so the tests delete and write the
        /// file at whatever path ConnectionForm uses.
        /// </summary>
        static readonly string SavePath = (string)typeof(ConnectionForm)
            .GetField("SavePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Gives neighbouring indexes different colours, so a pixel drawn from the wrong entry
        /// shows up; for example, Entry(5) is (5, 250, 35) and Entry(0) is (0, 255, 0). The
        /// three-argument FromArgb sets alpha to 255, so ToArgb values compare directly with pixels
        /// read back from the bitmap.
        /// </summary>
        static Color Entry(int i)
        {
            return Color.FromArgb(i, 255 - i, (i * 7) & 255);
        }

        static int Pixel(MainForm form, int x, int y)
        {
            return ((Bitmap)Picture(form).Image).GetPixel(x, y).ToArgb();
        }

        static PictureBox Picture(MainForm form)
        {
            // Assumes that the picture box is the main form's first control.
            return (PictureBox)form.Controls[0];
        }

        static ListView CharList()
        {
            // Single throws when there is no CharSelector or more than one, so it depends on the
            // previous test's Dispose having closed its forms.
            return (ListView)Application.OpenForms.OfType<CharSelector>().Single().Controls[0];
        }

        static string State(int row)
        {
            // Sub-item 2 is the state column, which shows "Available", "Taken" or "You".
            return CharList().Items[row].SubItems[2].Text;
        }

        /// <summary>
        /// Reads, as the timer does after a type byte, a message that the server cuts short by
        /// closing the connection; returns what the read threw, or null if it didn't end.
        /// </summary>
        static Exception CutShort(Action<Connection> read)
        {
            // Only 11 zero bytes follow a 64 by 32 handshake that has no pids before the server
            // hangs up, which is fewer than either caller asks for (2048 bytes, or 32).
            using (Server server = new Server(Server.Handshake(64, 32).Concat(new byte[11]).ToArray(), true))
            {
                Connection connection = new Connection("127.0.0.1", server.Port);
                // Waits until the client has taken a type byte, so the read below starts on a
                // message body, as it would after a tick of the timer.
                Server.Pump(() => connection.WaitingData != DataTypeRecv.None);
                // Runs on a worker thread, so a read that blocks cannot hang the test.
                Task task = Task.Run(() => read(connection));
                // Wait returns false on timeout without throwing, which makes the result null; a
                // read that throws surfaces as an AggregateException whose InnerException is that
                // read's own exception.
                return Record.Exception(() => task.Wait(5000))?.InnerException;
            }
        }

        [Fact]
        public void StartShowsTheDefaultsOrWhatTheSettingsHold()
        {
            // The directory must exist: File.Create needs it, and File.Delete throws for a missing
            // directory but not for a missing file.
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            File.Delete(SavePath);
            using (ConnectionForm form = new ConnectionForm())
            {
                Assert.Equal("", form.Controls["tbIP"].Text);
                Assert.Equal("4244", form.Controls["tbPort"].Text);
            }
            // A file that ends after the address keeps the default port.
            using (BinaryWriter bw = new BinaryWriter(File.Create(SavePath)))
                bw.Write("server.test");
            using (ConnectionForm form = new ConnectionForm())
            {
                Assert.Equal("server.test", form.Controls["tbIP"].Text);
                Assert.Equal("4244", form.Controls["tbPort"].Text);
            }
        }

        [Fact]
        public void ConnectSavesTheSettingsAndOpensTheMainWindow()
        {
            using (Server server = new Server(Server.Handshake(160, 96, 62, 0x1234)))
            {
                ConnectionForm form = new ConnectionForm();
                form.Show();
                form.Controls["tbIP"].Text = "127.0.0.1";
                form.Controls["tbPort"].Text = server.Port;
                ((Button)form.Controls["bConnect"]).PerformClick();
                Assert.True(form.IsDisposed);
                Connection connection = ConnectionForm.Result;
                // Two pids in the handshake give two entries, in handshake order.
                Assert.Equal(new[] { 62, 0x1234 }, connection.chars.Select(c => c.pid));
                Assert.All(connection.chars, c => Assert.True(c.available && !c.taken));
                MainForm main = server.Open(connection);
                Assert.Equal(new Size(160, 96), main.ClientSize);
                // 62 appears as four lowercase hex digits.
                Assert.Equal("003e", CharList().Items[0].Text);
                // A fresh form shows the address and port just used, which proves that the click
                // saved them.
                using (ConnectionForm again = new ConnectionForm())
                {
                    Assert.Equal("127.0.0.1", again.Controls["tbIP"].Text);
                    Assert.Equal(server.Port, again.Controls["tbPort"].Text);
                }
            }
        }

        [Fact]
        public void BadPortsAndHandshakesAreRefused()
        {
            Assert.Throws<ArgumentException>(() => new Connection("127.0.0.1", "port"));
            using (Server server = new Server(Server.Handshake(0, 480)))
                Assert.Throws<InvalidDataException>(() => new Connection("127.0.0.1", server.Port));
            // Taking only the width and height leaves out the count byte, so the handshake ends
            // early.
            using (Server server = new Server(Server.Handshake(640, 480).Take(4).ToArray(), true))
                Assert.Throws<EndOfStreamException>(() => new Connection("127.0.0.1", server.Port));
        }

        [Fact]
        public void FullFrameShowsThePixelsInThePaletteColours()
        {
            using (Server server = new Server(Server.Handshake(64, 32)))
            {
                MainForm form = server.Open(new Connection("127.0.0.1", server.Port));
                // Values run 0 to 250, so most palette entries appear in the 2048 pixels.
                byte[] pixels = Enumerable.Range(0, 64 * 32).Select(i => (byte)(i % 251)).ToArray();
                server.SendScreen(pixels, Entry);
                // Pixel (63, 31) is the last one, index 2047, whose value is 2047 % 251 = 39; once
                // it is painted, the loop below checks every pixel.
                Server.Pump(() => Pixel(form, 63, 31) == Entry(pixels[64 * 32 - 1]).ToArgb());
                for (int i = 0; i < pixels.Length; i++)
                    Assert.Equal(Entry(pixels[i]).ToArgb(), Pixel(form, i % 64, i / 64));
            }
            Assert.IsType<EndOfStreamException>(CutShort(c => c.Read(new byte[64 * 32])));
        }

        [Fact]
        public void CompressedFrameChangesTheFlaggedRowsAndPaletteEntries()
        {
            using (Server server = new Server(Server.Handshake(160, 64)))
            {
                MainForm form = server.Open(new Connection("127.0.0.1", server.Port));
                byte[] pixels = new byte[160 * 64];
                pixels[160 * 63] = 7;
                server.SendScreen(pixels, Entry);
                // Band 0: block 1, its row 3. Band 1: nothing. Then palette entry 7 alone.
                server.Out.Write((byte)DataTypeRecv.CompressedScreen);
                // 160 by 64 makes five 32-pixel blocks across and two 32-row bands; bit 1 of the
                // mask selects x from 32 to 63.
                server.Out.Write(2u);
                server.Out.Write(1u << 3);
                server.Out.Write(Enumerable.Repeat((byte)5, 32).ToArray());
                server.Out.Write(0u);
                // These flags continue the same message after the last band, with no type byte of
                // their own, unlike the standalone palette message at 404.
                server.SendPaletteFlags(1u << 7, 0, 0, 0, 0, 0, 0, 0);
                server.SendColor(Color.FromArgb(1, 2, 3));
                // Pixel (0, 63) holds index 7, so its new colour shows that the palette part was
                // applied.
                Server.Pump(() => Pixel(form, 0, 63) == Color.FromArgb(1, 2, 3).ToArgb());
                Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), Pixel(form, 0, 63));
                for (int x = 0; x < 160; x++)
                    Assert.Equal(Entry(x >= 32 && x < 64 ? 5 : 0).ToArgb(), Pixel(form, x, 3));
                // Rows 2 and 4 of block 1, and row 35 (row 3 of band 1), must keep entry 0,
                // because only row 3 of band 0 was flagged.
                Assert.Equal(Entry(0).ToArgb(), Pixel(form, 32, 2));
                Assert.Equal(Entry(0).ToArgb(), Pixel(form, 32, 4));
                Assert.Equal(Entry(0).ToArgb(), Pixel(form, 32, 35));
            }
            Assert.IsType<EndOfStreamException>(CutShort(c => c.Read(new byte[64], 0, 32)));
        }

        [Fact]
        public void PaletteUpdateChangesOnlyTheFlaggedEntries()
        {
            using (Server server = new Server(Server.Handshake(160, 32)))
            {
                MainForm form = server.Open(new Connection("127.0.0.1", server.Port));
                byte[] pixels = new byte[160 * 32];
                pixels[0] = 34;
                pixels[1] = 35;
                server.SendScreen(pixels, Entry);
                // Bit 3 of flag 1 is entry 35.
                server.Out.Write((byte)DataTypeRecv.CompressedPalette);
                server.SendPaletteFlags(0, 1u << 3, 0, 0, 0, 0, 0, 0);
                // One flag bit is set, so exactly one colour follows.
                server.SendColor(Color.FromArgb(9, 8, 7));
                Server.Pump(() => Pixel(form, 1, 0) == Color.FromArgb(9, 8, 7).ToArgb());
                Assert.Equal(Color.FromArgb(9, 8, 7).ToArgb(), Pixel(form, 1, 0));
                // Entry 34 shares flag 1 with entry 35 but has a clear bit, so its colour must not
                // change.
                Assert.Equal(Entry(34).ToArgb(), Pixel(form, 0, 0));
                Assert.Equal(Entry(0).ToArgb(), Pixel(form, 2, 0));
            }
        }

        [Fact]
        public void TurnSendsThePointerPositionUntilItEnds()
        {
            using (Server server = new Server(Server.Handshake(160, 96)))
            {
                MainForm form = server.Open(new Connection("127.0.0.1", server.Port));
                // The timer ticks a while before anything arrives.
                Server.Pump(() => false, 200);
                // This moves the real pointer, so the test needs an interactive desktop.
                Cursor.Position = Picture(form).PointToScreen(new Point(10, 12));
                server.Out.Write((byte)DataTypeRecv.BeginTurn);
                server.Out.Write((short)0x3e);
                // The five bytes are one Mouse message: a type byte and two Int16 coordinates.
                Server.Pump(() => server.Available >= 5);
                string turnTitle = form.Text;
                Assert.Equal((byte)DataTypeSend.Mouse, server.In.ReadByte());
                Assert.Equal(10, server.In.ReadInt16());
                Assert.Equal(12, server.In.ReadInt16());

                server.Out.Write((byte)DataTypeRecv.EndTurn);
                Server.Pump(() => form.Text != turnTitle);
                // The title during the turn was the base title plus the turn text, which names the
                // pid in hex.
                Assert.Equal(form.Text + ": Your move! (003e)", turnTitle);
                Cursor.Position = Picture(form).PointToScreen(new Point(20, 22));
                // Waits 300 ms for any byte after the pointer moves; none should come once the
                // turn has ended.
                Server.Pump(() => server.Available > 0, 300);
                Assert.Equal(0, server.Available);
            }
        }

        [Fact]
        public void ClicksGoToTheServer()
        {
            using (Server server = new Server(Server.Handshake(160, 32)))
            {
                PictureBox picture = Picture(server.Open(new Connection("127.0.0.1", server.Port)));
                // The protected On methods are invoked directly, with no window input involved.
                Server.Raise(picture, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Server.Raise(picture, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Server.Raise(picture, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                Server.Raise(picture, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                // ReadBytes(4) returning only type bytes shows that each click is a single byte
                // with no coordinates, even though no turn has begun.
                Assert.Equal(new byte[] { (byte)DataTypeSend.LMouseDown, (byte)DataTypeSend.LMouseUp,
                    (byte)DataTypeSend.RMouseDown, (byte)DataTypeSend.RMouseUp }, server.In.ReadBytes(4));
            }
        }

        [Fact]
        public void CharacterListTakesAndReleasesTheActivatedRow()
        {
            using (Server server = new Server(Server.Handshake(160, 32, 62, 0x1234)))
            {
                server.Open(new Connection("127.0.0.1", server.Port));
                ListView list = CharList();
                Assert.Equal(new[] { "003e", "Vic", "Available" },
                    list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                Assert.Equal(new[] { "1234", "Unknown", "Available" },
                    list.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                // The activated row is the selected one, so its index, 1, is the byte sent with
                // TakeChar.
                list.Items[1].Selected = true;
                Server.Raise(list, "OnItemActivate", EventArgs.Empty);
                // ReadBytes blocks for up to the five-second ReadTimeout that Server.Open sets.
                Assert.Equal(new byte[] { (byte)DataTypeSend.TakeChar, 1 }, server.In.ReadBytes(2));
                Assert.Equal("You", State(1));
                // Activating a row the client already holds releases it.
                Server.Raise(list, "OnItemActivate", EventArgs.Empty);
                Assert.Equal(new byte[] { (byte)DataTypeSend.ReleaseChar, 1 }, server.In.ReadBytes(2));
                Assert.Equal("Available", State(1));
            }
        }

        [Fact]
        public void CharacterStateFollowsTheServerAndIgnoresBadIndexes()
        {
            using (Server server = new Server(Server.Handshake(160, 32, 62, 97)))
            {
                server.Open(new Connection("127.0.0.1", server.Port));
                server.Out.Write(new byte[] { (byte)DataTypeRecv.CharTaken, 1 });
                Server.Pump(() => State(1) == "Taken");
                Assert.Equal("Taken", State(1));
                // Index 2 is past the last of the two rows; the CharAvail is ignored, yet the
                // CharTaken 0 that follows in the same write is still handled.
                server.Out.Write(new byte[] { (byte)DataTypeRecv.CharAvail, 2, (byte)DataTypeRecv.CharTaken, 0 });
                Server.Pump(() => State(0) == "Taken");
                Assert.Equal(new[] { "Taken", "Taken" }, new[] { State(0), State(1) });
                server.Out.Write(new byte[] { (byte)DataTypeRecv.CharAvail, 1 });
                Server.Pump(() => State(1) == "Available");
                Assert.Equal("Available", State(1));
            }
        }

        [Fact]
        public void ExitClosesTheConnectionAndStopsReading()
        {
            using (Server server = new Server(Server.Handshake(160, 32, 62)))
            {
                MainForm form = server.Open(new Connection("127.0.0.1", server.Port));
                // The CharTaken after Exit must stay unread, which the check at 505 confirms after
                // 200 ms.
                server.Out.Write(new byte[] { (byte)DataTypeRecv.Exit, (byte)DataTypeRecv.CharTaken, 0 });
                Server.Pump(() => server.Closed);
                Assert.True(server.Closed);
                Assert.EndsWith(": Server exited", form.Text);
                Server.Pump(() => false, 200);
                Assert.Equal("Available", State(0));
                // A click after it is dropped.
                Server.Raise(Picture(form), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            }
            // A server that closes without Exit ends as Exit does.
            using (Server server = new Server(Server.Handshake(160, 32), true))
            {
                // Built directly instead of through Server.Open, which would ask the already
                // closed TcpClient for its stream; with no peer set, Dispose only closes the
                // accepted client.
                MainForm form = new MainForm(new Connection("127.0.0.1", server.Port));
                form.Show();
                Server.Pump(() => form.Text.EndsWith(": Server exited"));
                Assert.EndsWith(": Server exited", form.Text);
            }
        }
    }
}
