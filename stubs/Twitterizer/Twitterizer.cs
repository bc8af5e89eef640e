// Stand-in for the outside Twitterizer library (Twitterizer.Framework). The sign-in and posting service is not
// rebuilt: a status update fails with TwitterizerException ("not signed in"). No network address is contacted.
using System;

namespace Twitterizer.Framework
{
    public class TwitterizerException : Exception
    {
        public TwitterizerException(string message) : base(message) { }
    }

    public class TwitterStatus
    {
    }

    public class TwitterStatusMethods
    {
        public TwitterStatus Update(string status)
        {
            throw new TwitterizerException("Not signed in: the Twitter sign-in service is not available in this build.");
        }
    }

    public class Twitter
    {
        public Twitter(string username, string password)
        {
            Status = new TwitterStatusMethods();
        }

        public TwitterStatusMethods Status { get; private set; }
    }
}
