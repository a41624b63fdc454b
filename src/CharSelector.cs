/*
 * Lists the characters the server offered and lets the user claim or release one. The constructor
 * builds one row per entry of the connection's chars array in the same order, so a row index and a
 * chars index always name the same character, and SetCharState and the activation handler both
 * rely on that. Activating a row changes the local flags before telling the server, while the main
 * window calls SetCharState when the server reports a change.
 */
using System.Windows.Forms;
using System;

namespace FalloutClient
{
    partial class CharSelector : Form
    {
        readonly Connection connection;
        public CharSelector(Connection connection)
        {
            this.connection = connection;
            this.InitializeComponent();
            ListViewItem[] items = new ListViewItem[this.connection.chars.Length];
            for (int i = 0; i < items.Length; i++)
            {
                ControllableChar cc = this.connection.chars[i];
                // Columns are the pid as four lowercase hex digits (pid 62 gives "003e"), a
                // display name and the status text.
                items[i] = new ListViewItem(new string[]
                {
                    cc.pid.ToString("x4"),
                    NameFromPID(cc.pid),
                    StringFromStatus(cc)
                });
            }
            this.listView1.Items.AddRange(items);
        }

        static string StringFromStatus(ControllableChar cc)
        {
            // taken is tested first, so a character this client holds shows "You" even if a server
            // message has since set available; with neither flag set the row shows "Taken".
            if (cc.taken)
                return "You";
            else if (cc.available)
                return "Available";
            else return "Taken";
        }

        static string NameFromPID(int pid)
        {
            switch (pid)
            {
                case 62: return "Vic";
                case 160: return "Myron";
                case 161: return "Marcus";
                case 89: return "John Macrae";
                case 97: return "Sulik";
                case 107: return "Lenny";
                case 136: return "Cyberdog";
                case 162: return "Doc";
                case 152: return "Goris";
                case 163: return "Davin";
                case 164: return "Miria";
                case 79: return "Brainbot";
                case 342: return "Dogmeat";
                case 471: return "K9";
                default: break;
            }
            return "Unknown";
        }

        public void SetCharState(int index)
        {
            this.listView1.Items[index].SubItems[2].Text =
                StringFromStatus(this.connection.chars[index]);
        }

        private void listView1_ItemActivate(object sender, EventArgs e)
        {
            // MultiSelect is off, so the first selected index is the activated row.
            int index = this.listView1.SelectedIndices[0];
            if (this.connection.chars[index].available)
            {
                this.connection.chars[index].available = false;
                this.connection.chars[index].taken = true;
                // The request is the TakeChar type byte followed by the row index as one byte; the
                // character count was read from a single byte, so any index fits. A row that is
                // neither available nor taken does nothing.
                this.connection.WriteDataType(DataTypeSend.TakeChar);
                this.connection.WriteByte((byte)index);
                this.listView1.Items[index].SubItems[2].Text = "You";
            }
            else if (this.connection.chars[index].taken)
            {
                this.connection.chars[index].available = true;
                this.connection.chars[index].taken = false;
                this.connection.WriteDataType(DataTypeSend.ReleaseChar);
                this.connection.WriteByte((byte)index);
                this.listView1.Items[index].SubItems[2].Text = "Available";
            }
        }
    }
}
