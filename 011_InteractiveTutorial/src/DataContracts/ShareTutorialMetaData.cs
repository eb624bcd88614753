/*
 * Share request details (tutorial id, client id, privacy and recipients), plus a helper that
 * appends the recipients to a URL.
 */
using System.Runtime.Serialization;

namespace InteractiveTutorial.DataContracts
{
    [DataContract]
    public class ShareTutorialMetaData
    {
        public string id { get; set; }
        public string clientId { get; set; }
        public string privacy { get; set; }
        public string[] SharedList { get; set; }

        /// <summary>
        /// Appends a slash and then the SharedList entries joined by commas. For example,
        /// base/share with [a, b] returns base/share/a,b, and an empty list returns base/share/.
        /// SharedList must not be null, because its Length is read first.
        /// </summary>
        public string BuildShareList(string url)
        {
            int listlength = this.SharedList.Length;
            url += "/";
            for (int i = 0; i < this.SharedList.Length; i++)
            {
                var email = this.SharedList[i].ToString();
                if (email != null)
                {
                    url += email;
                    if (i != listlength - 1)
                    {
                        url += ",";
                    }
                }
            }

            return url;
        }
    }
}
