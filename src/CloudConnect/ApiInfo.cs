/*
 * Plain holders for the session and account state shared through AAA.apiInfo: gateway URL,
 * credentials, token and cookie, plus the package limits that updateInfo copies from a successful
 * login reply.
 */
using System.Xml;

namespace CloudConnect.Entity
{
    public class ApiInfo
    {
        public string tokenString = "";
        public string serviceGatewayURL = "";
        public string navigateURL = "";
        public string cookieheader = "";
        public string etagString = "";
        public string userID = "";
        public string userPassword = "";
        public string versionString = typeof(ApiInfo).Assembly.GetName().Version.ToString();
        public PackageInfo pi = new PackageInfo();
    }

    public class PackageInfo
    {
        public string maxFileSize = "";
        public string quota = "";
        public string usedSpace = "";
        public string expire = "";
        public FeatureList featureList = new FeatureList();

        /// <summary>
        /// Each element must be present under the reply root, or the indexer gives null and
        /// InnerText throws after the fields read before it were already changed.
        /// </summary>
        public void updateInfo(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            maxFileSize = root["maxfilesize"].InnerText;
            quota = root["quota"].InnerText;
            usedSpace = root["used"].InnerText;
            expire = root["expire"].InnerText;
            // Only the exact text "1" enables public sharing; "0", "true" or empty text give
            // false.
            featureList.Create_Public_Share = root["publicshare"].InnerText == "1";
        }
    }

    public class FeatureList
    {
        public bool Create_Public_Share = false;
    }
}
