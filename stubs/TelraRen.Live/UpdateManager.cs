// Stand-in for the vendor's update library (TelraRen.Live): downloads and reads the update file,
// offers a newer version and downloads it. The update file is plain XML:
// <update><version>2.1.0.0</version><action>NONE|DISABLE|ENABLE</action><url>file to download</url></update>
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace TelraRen.Live
{
    public class UpdateFile
    {
        public string Version = "0.0";
        public string Action = string.Empty;
        public string Url = string.Empty;
    }

    public class UpdateManager
    {
        public string UpdateFileUrl { get; set; }
        public string DownloadLocation { get; set; }

        public UpdateFile DownloadUpdateFile()
        {
            XmlDocument document = new XmlDocument();
            using (WebClient client = new WebClient())
            {
                document.LoadXml(client.DownloadString(UpdateFileUrl));
            }
            UpdateFile update = new UpdateFile();
            XmlElement root = document.DocumentElement;
            update.Version = root["version"] != null ? root["version"].InnerText.Trim() : update.Version;
            update.Action = root["action"] != null ? root["action"].InnerText.Trim() : update.Action;
            update.Url = root["url"] != null ? root["url"].InnerText.Trim() : update.Url;
            return update;
        }

        /// <summary>
        /// Offers the update when it is newer than currentVersion and returns OK when the user
        /// takes it; otherwise returns Cancel, after saying so when showLatest is set.
        /// </summary>
        public DialogResult ShowDialog(UpdateFile update, string currentVersion, bool showLatest)
        {
            if (new Version(update.Version) > new Version(currentVersion))
            {
                return MessageBox.Show(String.Format("Version {0} is available (you have {1}). Download it now?", update.Version, currentVersion),
                    "Update", MessageBoxButtons.OKCancel);
            }
            if (showLatest)
            {
                MessageBox.Show("You have the latest version.", "Update");
            }
            return DialogResult.Cancel;
        }

        public void DownloadFile(UpdateFile update)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(update.Url, Path.Combine(DownloadLocation, Path.GetFileName(new Uri(update.Url).LocalPath)));
            }
        }
    }
}
