/*
 * A settings panel of three stacked check boxes, each exposed as a bool property that reads or
 * writes the box's Checked state directly, so a value set before display shows in the box and the
 * user's changes are read back live.
 */
using System.Windows.Forms;

namespace com.Jallalia.MediaBridge.Plugin.JRMC
{
    /// <summary>
    /// The plug-in's settings as the host shows them.
    /// </summary>
    public class JRMCConfigControl : UserControl
    {
        private CheckBox showNodeAll = new CheckBox();
        private CheckBox waitForever = new CheckBox();
        private CheckBox useServer = new CheckBox();

        public JRMCConfigControl()
        {
            showNodeAll.Text = "Show the \"All\" node of each view";
            waitForever.Text = "Always wait for the player to start";
            useServer.Text = "Start the media server if it is installed";
            CheckBox[] boxes = { showNodeAll, waitForever, useServer };
            // Box i is placed at y = 10 + 25i, giving 10, 35 and 60; each is 20 high, leaving a
            // 5-pixel gap.
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].SetBounds(10, 10 + 25 * i, 300, 20);
            Controls.AddRange(boxes);
        }

        public bool ShowNodeAll
        {
            get { return showNodeAll.Checked; }
            set { showNodeAll.Checked = value; }
        }

        public bool WaitForever
        {
            get { return waitForever.Checked; }
            set { waitForever.Checked = value; }
        }

        public bool UseServerIfAvailable
        {
            get { return useServer.Checked; }
            set { useServer.Checked = value; }
        }
    }
}
