/*
 * Logs in to the service gateway and fills the shared static ApiInfo with the token, navigate URL,
 * cookie and package details from the reply. The login form builds one instance, copies the typed
 * credentials into apiInfo, then calls requestToken and treats an empty tokenString as a failed
 * login.
 */
using System.Security;
using System.Xml;
using CloudConnect.Entity;
using DorbeRel;

namespace CloudConnect.Utility
{
    public class AAA
    {
        public static ApiInfo apiInfo = new ApiInfo();
        private string sid;
        private string progKey;

        public AAA(string sid, string progKey)
        {
            this.sid = sid;
            this.progKey = progKey;
        }

        public void requestToken()
        {
            // The token is cleared first and set last, so an early return or an exception at any
            // step before the final line leaves it empty, which callers read as failure.
            apiInfo.tokenString = "";
            string reply = AddinModule.CurrentInstance.postData(apiInfo.serviceGatewayURL + "/member/login/",
                "<login><sid>" + SecurityElement.Escape(sid) + "</sid><progkey>" + SecurityElement.Escape(progKey) + "</progkey><userid>" +
                SecurityElement.Escape(apiInfo.userID) + "</userid><password>" + SecurityElement.Escape(apiInfo.userPassword) + "</password></login>");
            if (reply.IndexOf("<status>0</status>") == -1) return;
            XmlDocument doc = new XmlDocument();
            // Without a resolver, the parser cannot fetch external entities or DTDs named in the
            // reply.
            doc.XmlResolver = null;
            doc.LoadXml(reply);
            apiInfo.navigateURL = doc.DocumentElement["navigateurl"].InnerText;
            apiInfo.cookieheader = doc.DocumentElement["cookie"].InnerText;
            apiInfo.pi.updateInfo(doc);
            apiInfo.tokenString = doc.DocumentElement["token"].InnerText;
        }
    }
}
