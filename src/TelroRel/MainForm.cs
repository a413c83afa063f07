using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TelroRel {
    /// <summary>
    /// The game window: a 640x480 client area below a 24-pixel menu strip, whose menus set the
    /// BGM and SE volumes (0 to 5). The scenes poll the two static values every frame.
    /// </summary>
    public class MainForm : Form {
        private const string VolumeFile = "dat/volume.dat";
        private const int MaxVolume = 5;

        private static int bgmVolume;
        private static int seVolume;

        public static int BGMVolume {
            get { return bgmVolume; }
        }

        public static int SEVolume {
            get { return seVolume; }
        }

        public MainForm() {
            // Volumes saved at the last exit; 3 each when there are none.
            bgmVolume = seVolume = 3;
            if (File.Exists(VolumeFile)) {
                string[] lines = File.ReadAllLines(VolumeFile);
                bgmVolume = int.Parse(lines[0]);
                seVolume = int.Parse(lines[1]);
            }

            MenuStrip menu = new MenuStrip();
            // DGDevice draws every quad 24 pixels lower to clear the strip.
            menu.AutoSize = false;
            menu.Height = 24;
            menu.Items.Add(createVolumeMenu("BGM", bgmVolume, delegate(int v) { bgmVolume = v; }));
            menu.Items.Add(createVolumeMenu("SE", seVolume, delegate(int v) { seVolume = v; }));
            Controls.Add(menu);
            MainMenuStrip = menu;

            Text = "TelroRel";
            ClientSize = new Size(640, 480 + menu.Height);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
        }

        private ToolStripMenuItem createVolumeMenu(string name, int current, Action<int> setVolume) {
            ToolStripMenuItem parent = new ToolStripMenuItem(name);
            for (int i = 0; i <= MaxVolume; i++) {
                ToolStripMenuItem item = new ToolStripMenuItem(i.ToString());
                int volume = i;
                item.Checked = (i == current);
                item.Click += delegate {
                    setVolume(volume);
                    foreach (ToolStripMenuItem other in parent.DropDownItems) {
                        other.Checked = (other == item);
                    }
                };
                parent.DropDownItems.Add(item);
            }
            return parent;
        }

        // Main.MainLoop runs only while the form itself has the focus, which Mono doesn't give
        // back when a dialog closes; the form is enabled again then.
        protected override void OnEnabledChanged(EventArgs e) {
            base.OnEnabledChanged(e);
            if (Enabled) {
                Focus();
            }
        }

        public void SaveVolume() {
            File.WriteAllLines(VolumeFile, new string[] { bgmVolume.ToString(), seVolume.ToString() });
        }
    }
}
