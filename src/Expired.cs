using System.Drawing;
using System.Windows.Forms;

namespace FahrasApp
{
    /// <summary>
    /// Shown when the expiry check says "EX": this version has expired, and the link leads to the
    /// new one.
    /// </summary>
    public class Expired : Form
    {
        public Expired()
        {
            Text = "الفهارس " + Helper.AppVer;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 110);

            var message = new Label { Text = "انتهت صلاحية هذه النسخة من البرنامج.", AutoSize = true, Location = new Point(20, 20) };
            var releases = new LinkLabel { Text = "تحميل النسخة الجديدة", AutoSize = true, Location = new Point(20, 60) };
            releases.LinkClicked += (s, e) => Mainfrm.OpenLink(Helper.ReleasesURL);
            Controls.AddRange(new Control[] { message, releases });
        }
    }
}
