using System.Drawing;
using System.Windows.Forms;

namespace FahrasApp
{
    /// <summary>
    /// Shown when the expiry check says "ER": the check needs an internet connection.
    /// </summary>
    public class NoWifi : Form
    {
        public NoWifi()
        {
            Text = "الفهارس " + Helper.AppVer;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 110);

            var message = new Label { Text = "يحتاج البرنامج إلى الاتصال بالإنترنت للتحقق من صلاحية النسخة.", AutoSize = true, Location = new Point(20, 20) };
            var close = new Button { Text = "إغلاق", Location = new Point(20, 60), Size = new Size(100, 30) };
            close.Click += (s, e) => Close();
            // Enter closes the form as well as the button, since closing is the form's only
            // action.
            AcceptButton = close;
            Controls.AddRange(new Control[] { message, close });
        }
    }
}
