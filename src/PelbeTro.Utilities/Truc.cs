using System;

namespace PelbeTro.Utilities
{
    public class Truc
    {
        
        public Truc(EventHandler handler)
        {
            Target = new WeakReference(handler.Target);
            Handler = handler;
        }

        ~Truc()
        {

        }

        public WeakReference Target { get; set; }

        public EventHandler Handler { get; set; }
    }
}
