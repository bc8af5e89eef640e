// Stand-in for the outside Google GData .NET client library (Google.GData.Client / Google.GData.YouTube /
// Google.GData.Extensions.MediaRss). A YouTube entry and its media group can be filled in, but the sign-in and
// upload service is not rebuilt: every call that would reach the server throws AuthenticationException ("not
// signed in"). No network address is contacted.
using System;
using System.Collections.ObjectModel;

namespace Google.GData.Client
{
    [Serializable]
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string msg) : base(msg) { }
    }

    public class ExtensionCollection<T> : Collection<T> { }

    public class AtomUri
    {
        public string Content { get; set; }
    }

    public abstract class MediaSource
    {
    }

    public class MediaFileSource : MediaSource
    {
        public MediaFileSource(string fileName, string mimeType)
        {
            FileName = fileName;
            ContentType = mimeType;
        }

        public string FileName { get; private set; }
        public string ContentType { get; private set; }
    }

    public class AtomEntry
    {
        public AtomUri EditUri { get; set; }
        public MediaSource MediaSource { get; set; }
    }

    public class Service
    {
        internal const string NotSignedIn = "Not signed in: the Google sign-in and upload service is not available in this build.";

        /// <summary>
        /// The application name is dropped, where the library puts it into the user agent of its
        /// requests.
        /// </summary>
        public Service(string applicationName)
        {
        }

        /// <summary>Keeps nothing: there is no sign-in service to hand the credentials to.</summary>
        public void setUserCredentials(string username, string password)
        {
        }

        /// <summary>
        /// Throws for any URI, where the library fetches and parses the entry found at that
        /// address.
        /// </summary>
        public AtomEntry Get(string entryUri)
        {
            throw new AuthenticationException(NotSignedIn);
        }
    }
}

namespace Google.GData.Extensions.MediaRss
{
    public class MediaTitle
    {
        public MediaTitle(string value) { Value = value; }
        public string Value { get; set; }
    }

    public class MediaDescription
    {
        public MediaDescription(string value) { Value = value; }
        public string Value { get; set; }
    }

    public class MediaKeywords
    {
        public MediaKeywords(string value) { Value = value; }
        public string Value { get; set; }
    }

    public class MediaCategory
    {
        public MediaCategory(string value, string scheme) { Value = value; Scheme = scheme; }
        public string Value { get; set; }
        public string Scheme { get; set; }
    }

    public class MediaContent
    {
        public string Url { get; set; }
    }

    public class MediaThumbnail
    {
        public string Url { get; set; }
    }
}

namespace Google.GData.YouTube
{
    using Google.GData.Client;
    using Google.GData.Extensions.MediaRss;

    public class MediaGroup
    {
        private readonly ExtensionCollection<MediaCategory> _categories = new ExtensionCollection<MediaCategory>();
        private readonly ExtensionCollection<MediaThumbnail> _thumbnails = new ExtensionCollection<MediaThumbnail>();

        public MediaTitle Title { get; set; }
        public MediaDescription Description { get; set; }
        public MediaKeywords Keywords { get; set; }
        public MediaContent Content { get; set; }
        public ExtensionCollection<MediaCategory> Categories { get { return _categories; } }
        public ExtensionCollection<MediaThumbnail> Thumbnails { get { return _thumbnails; } }
    }

    public class YouTubeEntry : AtomEntry
    {
        public MediaGroup Media { get; set; }
        public bool Private { get; set; }
    }

    public class YouTubeService : Service
    {
        /// <summary>
        /// The client ID and developer key are dropped, unlike the library's YouTubeService, which
        /// sends the developer key with its requests.
        /// </summary>
        public YouTubeService(string applicationName, string client, string developerKey)
            : base(applicationName)
        {
        }

        public YouTubeEntry Upload(YouTubeEntry entry)
        {
            throw new AuthenticationException(NotSignedIn);
        }
    }
}
