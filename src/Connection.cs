using System;
using System.IO;
using System.Net.Sockets;

namespace FalloutClient
{
    /// <summary>
    /// available means no player holds the character, and taken means this client holds it. When
    /// both are false, another player holds it.
    /// </summary>
    class ControllableChar
    {
        public readonly int pid;
        public bool available;
        public bool taken;

        public ControllableChar(int pid)
        {
            this.pid = pid;
            this.available = true;
        }
    }

    class Connection
    {
        TcpClient client;
        NetworkStream stream;
        BinaryReader br;
        BinaryWriter bw;

        readonly byte[] buffer = new byte[1];

        readonly int width;
        readonly int height;

        public int Width { get { return this.width; } }
        public int Height { get { return this.height; } }

        /// <summary>
        /// Written by the read callback on a pool thread and read by the UI timer. None means no
        /// type byte has arrived yet.
        /// </summary>
        volatile DataTypeRecv waitingData = DataTypeRecv.None;

        public DataTypeRecv WaitingData { get { return this.waitingData; } }

        public readonly ControllableChar[] chars;

        /// <summary>
        /// A type is published when a full byte arrived. A read of no bytes means the server closed
        /// the connection, and is published as Exit. A read ended by Close publishes nothing; the
        /// stream comes as the read's state, since Close clears the field.
        /// </summary>
        private void RecieveData(IAsyncResult result)
        {
            int count;
            try
            {
                count = ((NetworkStream)result.AsyncState).EndRead(result);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            if (count == 1)
                this.waitingData = (DataTypeRecv)this.buffer[0];
            else
                this.waitingData = DataTypeRecv.Exit;
        }

        /// <summary>
        /// The handshake is Int16 width, Int16 height, a one-byte character count, then one UInt16
        /// pid per character. The first async read starts only after it, so handshake bytes are
        /// never taken as a type byte.
        /// </summary>
        public Connection(string address, string port)
        {
            int p;
            if (!int.TryParse(port, out p))
                throw new ArgumentException("port");
            this.client = new TcpClient(address, p);
            try
            {
                this.stream = this.client.GetStream();
                this.br = new BinaryReader(this.stream);
                this.bw = new BinaryWriter(this.stream);
                this.width = this.br.ReadInt16();
                this.height = this.br.ReadInt16();
                if (this.width <= 0 || this.height <= 0)
                    throw new InvalidDataException("Invalid screen size");
                // Read from the stream directly so that -1 marks a closed connection.
                int charCount = this.stream.ReadByte();
                if (charCount < 0)
                    throw new EndOfStreamException();
                this.chars = new ControllableChar[charCount];
                for (int i = 0; i < this.chars.Length; i++)
                {
                    this.chars[i] = new ControllableChar(
                        this.br.ReadUInt16());
                }
            }
            catch
            {
                // A failed handshake closes the connection before the error reaches the caller.
                this.client.Close();
                throw;
            }
            this.stream.BeginRead(this.buffer, 0, 1,
                this.RecieveData, this.stream);
        }

        public void Close()
        {
            // Reset so the timer sees nothing pending after close.
            this.waitingData = DataTypeRecv.None;
            this.stream.Close();
            this.client.Close();
            stream = null;
            client = null;
        }

        /// <summary>
        /// After Close the windows may still send input; it is dropped, as no server reads it.
        /// </summary>
        public void WriteDataType(DataTypeSend type)
        {
            if (this.stream != null)
                this.stream.WriteByte((byte)type);
        }

        public void WriteByte(byte b)
        {
            if (this.stream != null)
                this.bw.Write(b);
        }

        public void WriteInt16(Int16 value)
        {
            if (this.stream != null)
                this.bw.Write(value);
        }

        /// <summary>
        /// NetworkStream.Read may return fewer bytes than asked, so the reads loop until all are
        /// in. A closed connection ends them with EndOfStreamException, as BinaryReader's reads do.
        /// </summary>
        public void Read(byte[] buffer)
        {
            this.Read(buffer, 0, buffer.Length);
        }

        public void Read(byte[] buffer, int offset, int length)
        {
            int position = 0;
            while (position < length)
            {
                int count = stream.Read(buffer, offset + position, length - position);
                if (count == 0)
                    throw new EndOfStreamException();
                position += count;
            }
        }

        public int ReadByte()
        {
            return this.stream.ReadByte();
        }

        public int ReadShort()
        {
            return this.br.ReadInt16();
        }

        public int ReadInt()
        {
            return this.br.ReadInt32();
        }

        public UInt32 ReadUInt()
        {
            return this.br.ReadUInt32();
        }

        public void RestartAsync()
        {
            this.waitingData = DataTypeRecv.None;
            this.stream.BeginRead(this.buffer, 0, 1,
                this.RecieveData, this.stream);
        }
    }
}
