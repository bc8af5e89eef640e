/*
 * Keeps one process-wide ContentManager: the first instance constructed becomes Singleton, and
 * SelectAlternate reports no alternate file unless a subclass overrides it.
 */
using System;
using PelbeTro.Graphics;

namespace PelbeTro.Design
{
    public class ContentManager
    {
        protected static ContentManager s_singleton = null;

        public static ContentManager Singleton
        {
            get
            {
                return s_singleton;
            }
        }

        public ContentManager()
        {
            // Constructing a second instance throws, so a later construction cannot replace
            // Singleton.
            if (s_singleton != null)
                throw new InvalidOperationException("ContentManager is a singleton.");
            s_singleton = this;
        }

        public virtual bool SelectAlternate(string originalFile, out string alternativeFile)
        {
            alternativeFile = null;
            return false;
        }
    }
}
