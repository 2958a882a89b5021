using UnityEngine;
using System;
using System.Collections.Generic;

using System.IO;
using System.Net;
using System.Text;

public class PPFileUpload : MonoBehaviour
{
  public PPFileUpload()
  {}

  public static string uploadFile(Dictionary<string, string> files, string projectID, string userID)
  {
    string worldID = "none";

    foreach (KeyValuePair<string, string> f in files)
    {
      // the address carries an md5 hash of the api key, both from the settings
      string uploadURI = PPUtil.apiURL("/uploadimages");

      string fileParameterName = f.Key;
      string contentType = "application/octet-stream";

      string boundry = "---------------------------" + DateTime.Now.Ticks.ToString("x");
      byte[] boundarystart = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundry + "\r\n");
      byte[] boundaryend = System.Text.Encoding.ASCII.GetBytes("--" + boundry + "\r\n");

      // define the request to the fileNamepage
      HttpWebRequest request2 = (HttpWebRequest)WebRequest.Create(uploadURI);
      request2.Method = "POST";
      request2.KeepAlive = true;
      request2.Credentials = System.Net.CredentialCache.DefaultCredentials;
      request2.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
      // associate the predefined headers
      System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
      nvc.Add("Accept-Language", "en-us,en;q=0.5");
      request2.Headers.Add(nvc);

      request2.ContentType = "multipart/form-data; boundary=" + boundry;

      // grap the request stream
      Stream requeststream = request2.GetRequestStream();

      bool isTitle = true;
      string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";

      /* push the userID as a form url encoded parameter */
      requeststream.Write(boundarystart, 0, boundarystart.Length);
      string userIDHeader = string.Format(headerTemplate, "userID", userID);
      byte[] userIDBytes = System.Text.Encoding.UTF8.GetBytes(userIDHeader);
      requeststream.Write(userIDBytes, 0, userIDBytes.Length);

      /* push the projectID as a form url encoded parameter */
      requeststream.Write(boundarystart, 0, boundarystart.Length);
      string projectIDHeader = string.Format(headerTemplate, "projectID", projectID);
      byte[] projectIDBytes = System.Text.Encoding.UTF8.GetBytes(projectIDHeader);
      requeststream.Write(projectIDBytes, 0, projectIDBytes.Length);

      /* push the worldID as a form url encoded parameter, ONLY IF WORLD SAVED */
      if(worldID != "none"){
        requeststream.Write(boundarystart, 0, boundarystart.Length);
        string worldIDHeader = string.Format(headerTemplate, "worldID", worldID);
        byte[] worldIDBytes = System.Text.Encoding.UTF8.GetBytes(worldIDHeader);
        requeststream.Write(worldIDBytes, 0, worldIDBytes.Length);
      }

      /* push the image file */
      requeststream.Write(boundarystart, 0, boundarystart.Length);
      /* add the normalized header */
      string normalheaderTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
      string headerString = string.Format(normalheaderTemplate, fileParameterName, new FileInfo(f.Value).Name, contentType);
      byte[] normalParameterHeaderBytes = System.Text.Encoding.UTF8.GetBytes(headerString);
      requeststream.Write(normalParameterHeaderBytes, 0, normalParameterHeaderBytes.Length);

      // grab the file and push it over stream
      FileStream fileStream = new FileStream(f.Value, FileMode.Open, FileAccess.Read);
      try
      {
        byte[] dataBytes = new byte[4096];
        int bytes = 0;
        while ((bytes = fileStream.Read(dataBytes, 0, dataBytes.Length)) != 0)
        {
          requeststream.Write(dataBytes, 0, bytes);
        }
      }
      catch
      {
        requeststream.Close();
        throw;
      }
      finally
      {
        fileStream.Close();
      }

      // push the end boundary
      byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundry + "--\r\n");
      requeststream.Write(trailer, 0, trailer.Length);

      requeststream.Close();

      WebResponse response2 = null;
      try
      {
        response2 = request2.GetResponse();
        Stream stream2 = response2.GetResponseStream();
        StreamReader reader2 = new StreamReader(stream2);

        worldID = string.Empty;
        string result;
        while((result = reader2.ReadLine()) != null)
        {
          worldID += result;
        }
        response2.Close();
        response2 = null;
      }
      catch (Exception)
      {
        if (response2 != null)
        {
          response2.Close();
          response2 = null;
        }
        // a failed upload gives no world; the later files are not sent without it
        return "none";
      }
      finally
      {
        request2 = null;
      }
    }
    return worldID;
  }
}
