/*
 * Asks for a server address and port, tries to connect, and hands the open connection to the
 * caller through the static Result. The last address and port that worked are kept in a file under
 * the shared application data folder and loaded into the fields when the form opens.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace FalloutClient
{
    partial class ConnectionForm : Form
    {
        #region Constants

        static readonly string SaveDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "fallout2");
        static readonly string SavePath = Path.Combine(SaveDir, "MPclient.dat");

        #endregion

        /// <summary>
        /// Stays null unless a connection succeeded, which is how Program tells a closed dialog
        /// from a connected one.
        /// </summary>
        static Connection result;

        void LoadSettings()
        {
            if (File.Exists(SavePath))
            {
                BinaryReader br = new BinaryReader(File.OpenRead(SavePath));
                try
                {
                    this.tbIP.Text = br.ReadString();
                    this.tbPort.Text = br.ReadString();
                }
                catch { } // whatever, data wasn't correct
                br.Close();
            }
        }

        void SaveSettings()
        {
            if (!Directory.Exists(SaveDir))
                Directory.CreateDirectory(SaveDir);
            BinaryWriter bw = new BinaryWriter(File.Create(SavePath));
            bw.Write(tbIP.Text);
            bw.Write(tbPort.Text);
            bw.Close();
        }

        public static Connection Result
        {
            get { return result; }
        }

        public ConnectionForm()
        {
            this.InitializeComponent();
            this.LoadSettings();
        }

        #region Event handlers

        private void bConnect_Click(object sender, EventArgs e)
        {
            Connection c;
            try
            {
                // On failure the message is shown and the form stays open for another try, so
                // settings are saved only for a connection that worked.
                c = new Connection(this.tbIP.Text, this.tbPort.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            result = c;
            this.SaveSettings();
            this.Close();
        }

        #endregion
    }
}
