using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FahrasApp
{
    /// <summary>
    /// The main window, the Word add-in's installer and updater: installs the add-in's forms into
    /// Word's Normal template, removes the add-in, and links to the website and the releases.
    /// </summary>
    public class Mainfrm : Form
    {
        public Mainfrm()
        {
            Text = "الفهارس " + Helper.AppVer;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 170);

            var install = new Button { Text = "تثبيت", Location = new Point(20, 20), Size = new Size(150, 40) };
            var uninstall = new Button { Text = "إزالة", Location = new Point(190, 20), Size = new Size(150, 40) };
            var website = new LinkLabel { Text = "موقع البرنامج", AutoSize = true, Location = new Point(20, 90) };
            var releases = new LinkLabel { Text = "الإصدارات الجديدة", AutoSize = true, Location = new Point(20, 125) };
            install.Click += Install_Click;
            uninstall.Click += Uninstall_Click;
            website.LinkClicked += (s, e) => OpenLink(Helper.WebsiteURL);
            releases.LinkClicked += (s, e) => OpenLink(Helper.ReleasesURL);
            Controls.AddRange(new Control[] { install, uninstall, website, releases });
        }

        private void Install_Click(object sender, EventArgs e)
        {
            try
            {
                if (!WordClosed())
                    return;
                Helper.DeleteLogFile();
                FormMover.CopyFormsToNormalTemplate(Helper.GetAppFolder() + "Al_Fahares.docm");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void Uninstall_Click(object sender, EventArgs e)
        {
            try
            {
                if (!WordClosed())
                    return;
                string menuPath = Helper.WordMenuFullPath();
                if (File.Exists(menuPath))
                    File.Delete(menuPath);
                DeleteModuleFromNormal.DoDeletion();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Normal.dotm can only change while Word is closed. A running Word is closed when the user
        /// agrees, and its unsaved documents are lost; false when the user refuses.
        /// </summary>
        private static bool WordClosed()
        {
            if (!Helper.IsWordRunning())
                return true;
            if (MessageBox.Show("يجب إغلاق برنامج وورد أولاً، وستضيع المستندات غير المحفوظة. هل تريد إغلاقه الآن؟",
                    Helper.AppVer, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return false;
            Helper.KillWord();
            return true;
        }

        internal static void OpenLink(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
