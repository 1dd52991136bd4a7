/*
 * Transfers files between disk and the gateway using the session in AAA.apiInfo. An upload first
 * posts an init request with the parent folder, file ID, Base64 name, byte count and an attribute
 * fragment, then posts the raw bytes to the finish URL carrying the returned upload ID. A download
 * posts the file ID and writes the reply bytes to downloadPath. Both write 50 and then 100 to the
 * registry Percentage that progressForm polls.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using CloudConnect.Utility;
using CloudConnect.Win32;

namespace DorbeRel
{
    public class webUpload
    {
        public string userID = "";
        public int progressValue = 0;
        public string downloadPath = "";
        public string downloadFileID = "";
        public string attributeString = "";
        public string filePath = "";
        public string originalFilePath = "";
        public string fileName = "";
        public string base64FileName = "";
        public string parentFolderID = "";
        public string fileID = "";
        public bool isBackup = false;
        public string returnResponseXML = "";

        public void uploadAFile()
        {
            try
            {
                byte[] data = File.ReadAllBytes(filePath);
                // attributeString is inserted as raw XML, so callers must pass well-formed
                // elements or an empty string.
                returnResponseXML = AddinModule.CurrentInstance.postData(AAA.apiInfo.serviceGatewayURL + "/file/initbinaryupload/",
                    "<initbinaryupload><token>" + AAA.apiInfo.tokenString + "</token><parentid>" + parentFolderID + "</parentid><fileid>" + fileID +
                    "</fileid><filename>" + base64FileName + "</filename><size>" + data.Length + "</size>" + attributeString + "</initbinaryupload>");
                // A non-zero status leaves the server's reply in returnResponseXML for the caller,
                // and the finally block still sets 100.
                if (returnResponseXML.IndexOf("<status>0</status>") == -1) return;
                RegistryHandler.setPercentage("50");
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(returnResponseXML);
                string url = AAA.apiInfo.serviceGatewayURL + "/file/finishbinaryupload/?uploadid=" + Uri.EscapeDataString(doc.DocumentElement["uploadid"].InnerText);
                returnResponseXML = Encoding.UTF8.GetString(send(url, data));
            }
            catch (Exception)
            {
                // Any exception, including a WebException from a non-success HTTP status, is
                // reported as status 999.
                returnResponseXML = "<status>999</status>";
            }
            finally
            {
                // Runs on success, on an early return and after an exception, so progressForm sees
                // 100 and closes.
                RegistryHandler.setPercentage("100");
            }
        }

        public void downloadFile()
        {
            try
            {
                byte[] data = send(AAA.apiInfo.serviceGatewayURL + "/file/download/", Encoding.UTF8.GetBytes(
                    "<download><token>" + AAA.apiInfo.tokenString + "</token><fileid>" + downloadFileID + "</fileid></download>"));
                RegistryHandler.setPercentage("50");
                File.WriteAllBytes(downloadPath, data);
            }
            catch (Exception) { }
            finally
            {
                RegistryHandler.setPercentage("100");
            }
        }

        private byte[] send(string url, byte[] body)
        {
            using (WebClient client = new WebClient())
            {
                // UploadData sends a POST by default, and the login cookie goes with each request.
                client.Headers.Add("Cookie", AAA.apiInfo.cookieheader);
                return client.UploadData(url, body);
            }
        }
    }
}
