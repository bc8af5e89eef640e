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

        private System.Reflection.MethodInfo _method;

        /// <summary>
        /// Only the method is kept with the weakly held target, so the handler doesn't keep the
        /// target alive. Null once the target is collected.
        /// </summary>
        public EventHandler Handler
        {
            get
            {
                object target = Target.Target;
                return target == null && !_method.IsStatic ? null : (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), target, _method);
            }
            set
            {
                Target = new WeakReference(value.Target);
                _method = value.Method;
            }
        }
    }
}
