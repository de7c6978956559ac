/*
 * A fixed-size dialog, centred on the screen, that asks whether to keep waiting for the player;
 * both buttons close it through their DialogResult, OK or Cancel, and the Always wait box is read
 * afterwards through AlwaysWait.
 */
using System.Drawing;
using System.Windows.Forms;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
    /// <summary>
    /// Asked when the player is slow to start: OK keeps waiting, Cancel gives up.
    /// </summary>
    public class SlowStartup : Form
    {
        private CheckBox alwaysWait;

        public SlowStartup()
        {
            Text = "Media Bridge";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(340, 110);

            Label message = new Label();
            message.Text = "J. River Media Center is slow to start. Keep waiting for it?";
            message.SetBounds(10, 10, 320, 20);

            alwaysWait = new CheckBox();
            alwaysWait.Text = "Always wait";
            alwaysWait.SetBounds(10, 40, 320, 20);

            Button wait = new Button();
            wait.Text = "Keep waiting";
            // With DialogResult set, a click closes a form shown by ShowDialog and returns OK
            // without any Click handler.
            wait.DialogResult = DialogResult.OK;
            wait.SetBounds(140, 75, 90, 25);

            Button giveUp = new Button();
            giveUp.Text = "Give up";
            giveUp.DialogResult = DialogResult.Cancel;
            giveUp.SetBounds(240, 75, 90, 25);

            // Enter then presses Keep waiting and Escape presses Give up.
            AcceptButton = wait;
            CancelButton = giveUp;
            Controls.AddRange(new Control[] { message, alwaysWait, wait, giveUp });
        }

        public bool AlwaysWait
        {
            get { return alwaysWait.Checked; }
        }
    }
}
