/*
 * Maps file-system style calls onto HTTP requests to a storage service, putting AccountID in every
 * request URL and sending it with AccountKey as network credentials, so both must be set before
 * any call. Listing fetches a folder's XML and walks its fileSet and file elements, recursing into
 * subfolders. CreateDirectory sends MKCOL, InternalDelete sends DELETE, Put and Post upload
 * bodies, and GetStream and ReadAllBytes download them. Reads and MKCOL swallow failures and
 * return empty text, null or an object anyway, while InternalDelete and Post failures are thrown
 * to their callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace PelbeTro.IO
{
  public partial class WebDAVFileSystem : FileSystem
  {
    /// <summary>
    /// Base address of every request URL; the account ID and then a relative path are appended
    /// after it.
    /// </summary>
    const string _serviceRoot = "https://silverlight.services.live.com/";

    /// <summary>
    /// Used both as the first path segment of each request URL and as the credential user name; the
    /// key is the matching password.
    /// </summary>
    public string AccountID { get; set; }
    public string AccountKey { get; set; }

    /// <summary>
    /// Reports success as a bool: any exception from the two-argument overload, including
    /// DirectoryNotFoundException for a 404, becomes false.
    /// </summary>
    public override bool Delete(string path)
    {
      try
      {
        Delete(path, false);
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    public void Delete(string path, bool recursive)
    {
      InternalDelete(Path.GetFullPathInternal(path), path, recursive);
    }

    /// <summary>
    /// path is parsed into the Uri handed to the base class, so a null or relative string throws
    /// before the account fields are set.
    /// </summary>
    public WebDAVFileSystem(string accountID, string accountKey, string path) 
      : base(new Uri(path))
    {
      AccountID = accountID;
      AccountKey = accountKey;
    }

    /// <summary>
    /// Downloads the text at the service root plus AccountID, adding a slash and fileSetName only
    /// when fileSetName is non-empty, so an empty name fetches the account root listing.
    /// </summary>
    internal string Get(string fileSetName)
    {
      string url = _serviceRoot + AccountID;
      if (fileSetName.Length > 0)
      {
        url += "/" + fileSetName;
      }

      //Create the HTTP WebRequest
      HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
      httpRequest.Credentials = new NetworkCredential(AccountID, AccountKey);

      // Obtain the Web response so that we can load the list of root FolderItems.
      try
      {
        HttpWebResponse webResponse = (HttpWebResponse)httpRequest.GetResponse();
        Stream stream = webResponse.GetResponseStream();

        StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
        string contents = streamReader.ReadToEnd();

        webResponse.Close();
        streamReader.Close();
        return contents;
      }
      catch (WebException)
      {
        // Must do this as the response will return a 404 if the resource
        // does not exist on the service at startup.
      }
      catch (Exception)
      {
      }

      // Both catch blocks fall through to here, so callers cannot tell a failed or missing
      // resource from an empty body.
      return "";
    }

    public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      if (searchPattern == null)
        throw new ArgumentNullException("searchPattern");

      return InternalGetFileDirectoryNames(path, path, searchPattern, false, true, searchOption);
    }

    public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      if (searchPattern == null)
        throw new ArgumentNullException("searchPattern");

      return InternalGetFileDirectoryNames(path, path, searchPattern, true, false, searchOption);
    }

    /// <summary>
    /// Returns names relative to path: top-level entries appear bare and deeper ones carry their
    /// parent folders joined with '/'. For example, with AllDirectories a folder A holding b.txt
    /// gives A/b.txt from GetFiles, while GetDirectories returns A.
    /// </summary>
    public string[] InternalGetFileDirectoryNames(string path, string userPathOriginal, string searchPattern, bool includeFiles, bool includeDirs, SearchOption searchOption)
    {
      List<string> list = new List<string>();

      string text = Get(path);

      XmlDocument document = new XmlDocument();
      // A null resolver stops the parser from fetching any external DTD or entity the response
      // refers to.
      document.XmlResolver = null;
      // When Get returned an empty string, there is no root element to load, and the resulting
      // XmlException reaches the caller.
      document.Load(new StringReader(text));
      XmlNode documentElement = document.DocumentElement;
      foreach (XmlElement element in documentElement.ChildNodes)
      {
        // Folders are added only when they were asked for and their name fits searchPattern.
        if (element.Name == "fileSet" && element.HasAttribute("name"))
        {
          string attribute = element.GetAttribute("name");
          if (includeDirs && MatchesSearchPattern(attribute, searchPattern))
            list.Add(attribute);
          // Recursion runs whether or not the folder's own name matched, so a pattern like *.jpg
          // still finds files inside any subfolder; each level issues its own GET.
          if (searchOption != SearchOption.TopDirectoryOnly)
          {
            // Entries found deeper down are added with their parent folder in front.
            foreach (string name in InternalGetFileDirectoryNames(path + Path.DirectorySeparatorChar + attribute, userPathOriginal + Path.DirectorySeparatorChar + attribute, searchPattern, includeFiles, includeDirs, searchOption))
              list.Add(attribute + Path.DirectorySeparatorChar + name);
          }
        }
        else if (includeFiles && element.Name == "file" && element.HasAttribute("name"))
        {
          if (MatchesSearchPattern(element.GetAttribute("name"), searchPattern))
            list.Add(element.GetAttribute("name"));
        }
      }
      list.Sort();
      return list.ToArray();
    }

    /// <summary>
    /// Turns a wildcard pattern into an anchored, case-insensitive regex where * matches any run of
    /// characters, ? exactly one, and everything else is literal.
    /// </summary>
    private static bool MatchesSearchPattern(string name, string searchPattern)
    {
      // Example: "*.jpg" escapes to \*\.jpg, the replacements give .*\.jpg, and anchoring yields
      // ^.*\.jpg$, which matches "Photo.JPG" but not "jpg.txt".
      string regex = "^" + Regex.Escape(searchPattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
      // *.* is accepted outright, so names without any dot also match it, which its regex alone
      // would not allow.
      return searchPattern == "*.*" || Regex.IsMatch(name, regex, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Sends MKCOL, the WebDAV request that creates a collection, and returns a DirectoryInfo for
    /// path whether or not the server accepted it.
    /// </summary>
    public DirectoryInfo CreateDirectory(string path)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      if (path.Length == 0)
        throw new ArgumentException("path empty");
      // The invalid file-name set includes '/', so only a single folder name directly under the
      // account root passes, not a nested path.
      if (path.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
        throw new ArgumentException("Invalid path chars");

      string serviceRoot = _serviceRoot + AccountID + "/" + path;

      //Create the HTTP WebRequest
      HttpWebRequest httpRequest = (HttpWebRequest) WebRequest.Create(serviceRoot);
      httpRequest.Credentials = new NetworkCredential(AccountID, AccountKey);
      httpRequest.Method = "MKCOL";

      try
      {
        HttpWebResponse webResponse = (HttpWebResponse) httpRequest.GetResponse();
        webResponse.Close();
      }
      catch (WebException)
      {
      }
      catch (Exception)
      {
      }

      string fullPath = Path.GetFullPathInternal(path);
      return new DirectoryInfo(fullPath);
    }

    /// <summary>
    /// fullPath names the resource in the DELETE URL, and userPath is the text shown in the
    /// not-found message.
    /// </summary>
    internal void InternalDelete(string fullPath, string userPath, bool recursive)
    {
      if (fullPath == null)
        throw new ArgumentNullException("path");
      if (fullPath.Length == 0)
        throw new ArgumentException("path empty");
      if (fullPath.IndexOfAny(Path.GetInvalidPathChars()) != -1)
        throw new ArgumentException("Invalid path chars");

      string serviceRoot = _serviceRoot + AccountID + "/" + fullPath;
      
      //Create the HTTP WebRequest
      HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(serviceRoot);
      httpRequest.Credentials = new NetworkCredential(AccountID, AccountKey);
	    httpRequest.Method = "DELETE";

      try
      {
        HttpWebResponse webResponse = (HttpWebResponse)httpRequest.GetResponse();
        webResponse.Close();
      }
      catch (WebException webEx)
      {       
        // A 404 is reported as a not-found exception; all other web failures are passed on.
        if (webEx.Status == WebExceptionStatus.ProtocolError)
        {
          HttpWebResponse webResponse2 = (HttpWebResponse) webEx.Response;
          if (webResponse2.StatusCode == HttpStatusCode.NotFound)
          {
            throw new DirectoryNotFoundException(
              string.Format("Impossible de trouver une partie du chemin d'accès '{0}'.", userPath));
          }
        }
        // Every WebException other than a 404 response, including timeouts and connection
        // failures, is rethrown unchanged.
        throw;
      }
      catch (Exception)
      {
        throw;
      }    
    }

    /// <summary>
    /// With forceMemory false the caller receives the live response stream and must close it; with
    /// true the body is copied into memory and the network stream closed first. Any failure returns
    /// null rather than throwing.
    /// </summary>
    public Stream GetStream(string fileName, bool forceMemory)
    {
      if (fileName == null)
        throw new ArgumentNullException("fileName");
      if (fileName.Length == 0)
        throw new ArgumentException("fileName empty");
      if (fileName.IndexOfAny(Path.GetInvalidPathChars()) != -1)
        throw new ArgumentException("Invalid fileName chars");

      string serviceRoot = _serviceRoot + AccountID + "/" + fileName;

      //Create the HTTP WebRequest
      HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(serviceRoot);
      httpRequest.Credentials = new NetworkCredential(AccountID, AccountKey);

      try
      {
        HttpWebResponse webResponse = (HttpWebResponse)httpRequest.GetResponse();
        Stream stream = webResponse.GetResponseStream();

        if (forceMemory)
        {
          MemoryStream output = new MemoryStream();

          byte[] array = new byte[4096];
          int read;
          while ((read = stream.Read(array, 0, array.Length)) > 0)
          {
            output.Write(array, 0, read);
          }
          stream.Close();

          // Rewinds the copy so the caller reads from the first byte, not from the end where
          // writing left it.
          output.Seek(0, SeekOrigin.Begin);
          return output;
        }
        return stream;
      }
      catch (WebException)
      {
        // Must do this as the response will return a 404 if the resource
        // does not exist on the service at startup.
      }
      catch (Exception)
      {
      }

      return null;
    }

    /// <summary>
    /// Returns an empty array, not null, when the download fails, so a missing file and an empty
    /// file look the same.
    /// </summary>
    public byte[] ReadAllBytes(string path)
    {
      byte[] array = new byte[0];
      // A using block on a null stream is allowed and skips disposal, which is why the null check
      // can sit inside it.
      using (Stream stream = GetStream(path, false))
      {
        if (stream != null)
        {
          MemoryStream output = new MemoryStream();

          byte[] array2 = new byte[4096];
          int read;
          while ((read = stream.Read(array2, 0, array2.Length)) > 0)
          {
            output.Write(array2, 0, read);
          }

          array = output.ToArray();
        }
      }
      return array;
    }

    internal void Post(string fileSetName, string path)
    {
      string requestUriString = _serviceRoot + AccountID + "/" + fileSetName;
      HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(requestUriString);
      wr.Credentials = new NetworkCredential(AccountID, AccountKey);
      wr.Method = "POST";
      wr.ContentType = "application/zip";
      byte[] bytes = File.ReadAllBytes(path);
      wr.ContentLength = bytes.Length;

      try
      {
        using (Stream stream = wr.GetRequestStream())
        {
          byte[] output = new byte[4096];
          int offset = 0;
          while (offset < bytes.Length)
          {
            // Writes at most 4096 bytes per call; the buffer only supplies that size. A 10000-byte
            // file goes out as 4096, 4096 and 1808 bytes, matching the ContentLength set above.
            int count = System.Math.Min(bytes.Length - offset, output.Length);
            stream.Write(bytes, offset, count);
            offset += count;
          }
        }

        HttpWebResponse httpWebResponse = (HttpWebResponse) wr.GetResponse();
        httpWebResponse.Close();
      }
      catch (WebException)
      {
        throw;
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Same upload as the file overload but read from input; the declared length is input.Length,
    /// so input must sit at its start for the body to match it.
    /// </summary>
    internal void Post(string fileSetName, Stream input)
    {
      string requestUriString = _serviceRoot + AccountID + "/" + fileSetName;
      HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(requestUriString);
      wr.Credentials = new NetworkCredential(AccountID, AccountKey);
      wr.Method = "POST";
      wr.ContentType = "application/zip";
      wr.ContentLength = (int) input.Length;

      try
      {
        using (Stream stream = wr.GetRequestStream())
        {
          byte[] output = new byte[4096];
          int size;
          while ((size = input.Read(output, 0, output.Length)) > 0)
          {
            stream.Write(output, 0, size);
          }
        }

        HttpWebResponse httpWebResponse = (HttpWebResponse) wr.GetResponse();
        httpWebResponse.Close();
      }
      catch (WebException)
      {
        throw;
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Uploads bytes with PUT, choosing the content type from the path suffix. Failures are shown
    /// in a message box instead of thrown, and null is returned on every path.
    /// </summary>
    public Stream Put(string path, byte[] bytes)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      if (path.Length == 0)
        throw new ArgumentException("path empty");
      if (path.IndexOfAny(Path.GetInvalidPathChars()) != -1)
        throw new ArgumentException("Invalid path chars");

      string serviceRoot = _serviceRoot + AccountID + "/" + path;

      //Create the HTTP WebRequest
      HttpWebRequest httpRequest = (HttpWebRequest) WebRequest.Create(serviceRoot);
      httpRequest.Credentials = new NetworkCredential(AccountID, AccountKey);
      httpRequest.Method = "PUT";
      httpRequest.ContentLength = bytes.Length;
      
      // EndsWith is case-sensitive, so "photo.JPG" falls through to application/zip like any
      // unlisted extension.
      if (path.EndsWith(".jpg"))
      {

        httpRequest.ContentType = "image/jpeg";
      }
      else if (path.EndsWith(".mp3"))
      {
        httpRequest.ContentType = "audio/mpeg";
      }
      else if (path.EndsWith(".wma"))
      {
        httpRequest.ContentType = "audio/x-ms-wma";
      }
      else if (path.EndsWith(".wmv"))
      {
        httpRequest.ContentType = "video/x-ms-wmv";
      }
      else
      {
        httpRequest.ContentType = "application/zip";
      }

      try
      {
        using (Stream stream = httpRequest.GetRequestStream())
        {
          byte[] output = new byte[4096];
          int offset = 0;
          while (offset < bytes.Length)
          {
            int size = System.Math.Min(bytes.Length - offset, output.Length);
            stream.Write(bytes, offset, size);
            offset += size;
          }
        }

        HttpWebResponse httpWebResponse = (HttpWebResponse)httpRequest.GetResponse();
        httpWebResponse.Close();
      }
      catch (WebException webEx)
      {
        System.Windows.MessageBox.Show(webEx.Message);
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }

      return null;
    }
  }
}
