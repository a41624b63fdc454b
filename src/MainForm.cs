/*
 * Shows the server's 8-bit indexed screen and sends mouse input back. A 50 ms timer drives
 * everything on the UI thread: during this client's turn it sends the pointer position, then it
 * checks the type byte the Connection's background read published, reads that message's payload
 * synchronously, applies it, and restarts the background read. The payload must be read fully
 * before RestartAsync, or the next background read would take a payload byte as a type.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace FalloutClient
{
    partial class MainForm : Form
    {
        [DllImport("user32.dll")]
        static extern Int16 GetAsyncKeyState(Keys key);

        readonly Connection connection;
        readonly Bitmap bmp;
        /// <summary>
        /// One byte per pixel; it keeps the last frame, since compressed updates overwrite only
        /// changed rows of changed tiles.
        /// </summary>
        readonly byte[] screenBuffer;
        readonly Rectangle lockRect;
        /// <summary>
        /// Each palette entry arrives as four bytes; the first three are used as red, green and
        /// blue and the fourth is read and dropped.
        /// </summary>
        readonly byte[] paletteBuffer = new byte[4];
        readonly uint[] compPaletteFlags = new uint[8];
        readonly CharSelector cs;

        bool SendingMouse = false;

        public MainForm(Connection connection)
        {
            this.connection = connection;
            screenBuffer = new byte[connection.Width * connection.Height];
            lockRect = new Rectangle(0, 0, connection.Width, connection.Height);
            InitializeComponent();
            ClientSize = new Size(connection.Width, connection.Height);
            bmp = new Bitmap(connection.Width, connection.Height,
                PixelFormat.Format8bppIndexed);
            pictureBox1.Image = bmp;

            cs = new CharSelector(connection);
            cs.Show();
        }

        int lastX = -1;
        int lastY = -1;

        private void timer1_Tick(object sender, EventArgs e)
        {
            Point p;
            if (SendingMouse)
            {
                p = pictureBox1.PointToClient(Control.MousePosition);
                // Positions up to 10 pixels outside the image are still sent, so with width 640 an
                // X from -10 to 649 passes; an unchanged position is not resent.
                if (p.X >= -10 && p.Y >= -10 &&
                    p.X < connection.Width + 10 && p.Y < connection.Height + 10)
                    if (p.X != lastX || p.Y != lastY)
                    {
                        // A mouse message is the Mouse type byte followed by X and Y as 16-bit
                        // values.
                        connection.WriteDataType(DataTypeSend.Mouse);

                        connection.WriteInt16((Int16)p.X);
                        connection.WriteInt16((Int16)p.Y);

                        lastX = p.X;
                        lastY = p.Y;
                    }
            }
            switch (connection.WaitingData)
            {
                case DataTypeRecv.None:
                    return;
                case DataTypeRecv.Screen:
                    {
                        // A full frame is Width*Height pixel bytes followed by 256 four-byte
                        // palette entries, e.g. 307200 + 1024 bytes at 640x480.
                        connection.Read(screenBuffer);
                        BitmapData bd = bmp.LockBits(lockRect, ImageLockMode.WriteOnly,
                            PixelFormat.Format8bppIndexed);
                        Marshal.Copy(screenBuffer, 0, bd.Scan0, screenBuffer.Length);
                        bmp.UnlockBits(bd);
                        ColorPalette pal = bmp.Palette;
                        for (int i = 0; i < 256; i++)
                        {
                            connection.Read(paletteBuffer);
                            pal.Entries[i] = Color.FromArgb(paletteBuffer[0],
                                paletteBuffer[1], paletteBuffer[2]);
                        }
                        // The Palette getter returns a copy, so edits take effect only when it is
                        // assigned back.
                        bmp.Palette = pal;
                        pictureBox1.Invalidate();
                    }
                    break;
                case DataTypeRecv.CompressedScreen:
                    {
                        // The screen is cut into 32x32 tiles. Each tile row starts with a 32-bit
                        // mask, one bit per tile column; each set bit is followed by a submask
                        // marking changed pixel rows, and each marked row carries 32 bytes. With
                        // width 640, tile row 1, column 2, row bit 5 writes at (1*32+5)*640+2*32 =
                        // 23744. Pixels past the last full tile are not touched here.
                        for (int row = 0; row < connection.Height / 32; row++)
                        {
                            uint mask = connection.ReadUInt();
                            if (mask == 0)
                                continue;
                            for (int col = 0; col < connection.Width / 32; col++)
                            {
                                if ((mask & (1 << col)) == 0)
                                    continue;
                                uint submask = connection.ReadUInt();
                                for (int i = 0; i < 32; i++)
                                {
                                    if ((submask & (1 << i)) == 0)
                                        continue;
                                    connection.Read(screenBuffer,
                                        (row * 32 + i) * connection.Width + col * 32, 32);
                                }
                            }
                        }
                        BitmapData bd = bmp.LockBits(lockRect, ImageLockMode.WriteOnly,
                            PixelFormat.Format8bppIndexed);
                        Marshal.Copy(screenBuffer, 0, bd.Scan0, screenBuffer.Length);
                        bmp.UnlockBits(bd);
                    }
                    // continue to palette
                    goto case DataTypeRecv.CompressedPalette;
                // A compressed screen always falls into this case, so its message carries a
                // compressed palette right after the tiles.
                case DataTypeRecv.CompressedPalette:
                    {
                        // Eight 32-bit flag words, one bit per entry of the 256-color palette, all
                        // come before any color bytes; bit j of word i then reads entry i*32+j, so
                        // word 3 bit 4 updates entry 100.
                        for (int i = 0; i < compPaletteFlags.Length; i++)
                        {
                            compPaletteFlags[i] = connection.ReadUInt();
                        }
                        ColorPalette pal = bmp.Palette;
                        for (int i = 0; i < compPaletteFlags.Length; i++)
                        {
                            if (compPaletteFlags[i] == 0)
                                continue;
                            for (int j = 0; j < 32; j++)
                                if ((compPaletteFlags[i] & (1 << j)) != 0)
                                {
                                    connection.Read(paletteBuffer);
                                    pal.Entries[i * 32 + j] = Color.FromArgb(
                                        paletteBuffer[0], paletteBuffer[1], paletteBuffer[2]);
                                }
                        }
                        bmp.Palette = pal;
                        pictureBox1.Invalidate();
                    }
                    break;
                case DataTypeRecv.BeginTurn:
                    {
                        // The turn message carries a 16-bit pid, shown in the title in hex; mouse
                        // positions go out until EndTurn.
                        int pid = connection.ReadShort();
                        Text = "Fallout: Your move! (" + pid.ToString("x4") + ")";
                        SendingMouse = true;
                    }
                    break;
                case DataTypeRecv.EndTurn:
                    Text = "Fallout";
                    SendingMouse = false;
                    break;
                case DataTypeRecv.Exit:
                    this.Text = "Fallout: Server exited";
                    // Returns without RestartAsync because Close has dropped the stream, and the
                    // stopped timer reads nothing more.
                    connection.Close();
                    timer1.Enabled = false;
                    return;
                case DataTypeRecv.CharAvail:
                    {
                        // ReadByte gives -1 at end of stream, which the range test drops like any
                        // index outside the list. Only the available flag changes, so a character
                        // this client holds still shows "You".
                        int index = connection.ReadByte();
                        if (index >= 0 && index < connection.chars.Length)
                        {
                            connection.chars[index].available = true;
                            cs.SetCharState(index);
                        }
                    }
                    break;
                case DataTypeRecv.CharTaken:
                    {
                        int index = connection.ReadByte();
                        if (index >= 0 && index < connection.chars.Length)
                        {
                            connection.chars[index].available = false;
                            cs.SetCharState(index);
                        }
                    }
                    break;

            }
            // Type values with no case also land here without reading anything.
            connection.RestartAsync();
        }

        private void MainForm_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void MainForm_MouseDown(object sender, MouseEventArgs e)
        {
            // Button events are sent whether or not it is this client's turn; after Close,
            // WriteDataType drops them.
            if (e.Button == MouseButtons.Left)
                connection.WriteDataType(DataTypeSend.LMouseDown);
            if (e.Button == MouseButtons.Right)
                connection.WriteDataType(DataTypeSend.RMouseDown);
        }

        private void MainForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                connection.WriteDataType(DataTypeSend.LMouseUp);
            if (e.Button == MouseButtons.Right)
                connection.WriteDataType(DataTypeSend.RMouseUp);
        }
    }
}
