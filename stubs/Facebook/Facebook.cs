// Stand-in for the outside Facebook Developer Toolkit (Facebook.Session / Facebook.Rest / Facebook.Schema). The
// sign-in and upload service is not rebuilt: Login fails with FacebookException("Login attempt failed ..."), and the
// REST calls refuse with "not signed in". No network address is contacted.
using System;
using System.Collections.Generic;
using System.IO;

namespace Facebook.Utility
{
    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message) { }
    }
}

namespace Facebook.Schema
{
    public static class Enums
    {
        public enum ExtendedPermissions
        {
            offline_access,
            publish_stream
        }
    }

    public class video
    {
    }
}

namespace Facebook.Session
{
    using Facebook.Schema;
    using Facebook.Utility;

    public abstract class FacebookSession
    {
        internal const string NotSignedIn = "Not signed in: the Facebook sign-in service is not available in this build.";

        public abstract void Login();
        public abstract void Logout();
    }

    public class DesktopSession : FacebookSession
    {
        /// <summary>
        /// All five arguments are dropped here, while the toolkit's session keeps the application
        /// key, secret, session key and permissions for signing in.
        /// </summary>
        public DesktopSession(string appKey, string sessionSecret, string sessionKey, bool isWPF, List<Enums.ExtendedPermissions> permissions)
        {
        }

        public override void Login()
        {
            throw new FacebookException("Login attempt failed. " + NotSignedIn);
        }

        public override void Logout()
        {
        }
    }
}

namespace Facebook.Rest
{
    using Facebook.Schema;
    using Facebook.Session;
    using Facebook.Utility;

    public class Api
    {
        /// <summary>
        /// The session is not kept, unlike the toolkit's Api, which sends its REST calls through
        /// that session.
        /// </summary>
        public Api(FacebookSession session)
        {
            Video = new Video();
            Stream = new Stream();
        }

        public Video Video { get; private set; }
        public Stream Stream { get; private set; }
    }

    public class Video
    {
        public video Upload(string title, string description, FileInfo data)
        {
            throw new FacebookException(FacebookSession.NotSignedIn);
        }
    }

    public class Stream
    {
        public string Publish(string message, attachment attachment, IList<action_link> actionLinks, string target_id, long uid)
        {
            throw new FacebookException(FacebookSession.NotSignedIn);
        }
    }

    public class action_link
    {
    }

    public class attachment_property
    {
    }

    public class attachment
    {
        public string name { get; set; }
        public string href { get; set; }
        public string caption { get; set; }
        public string description { get; set; }
        public List<attachment_property> properties { get; set; }
        public List<attachment_media> media { get; set; }
    }

    public class attachment_media
    {
    }

    public class attachment_media_video : attachment_media
    {
        public string video_src { get; set; }
        public string preview_img { get; set; }
    }
}
