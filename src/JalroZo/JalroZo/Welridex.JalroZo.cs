using System;
using System.Windows.Forms;
using Welridex;

namespace JalroZo
{
    public class NovaUpdateException : System.Exception
    {

        public NovaUpdateException()
        {
        }

        public NovaUpdateException(string message)
            : base(message)
        {
        }

        protected NovaUpdateException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
 
        }

        public NovaUpdateException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }


    }

    public class NovaUpdateNoErrorException : System.Exception
     {

         public NovaUpdateNoErrorException()
         {

         }

         public NovaUpdateNoErrorException(string message)
            : base(message)
        {

        }

        protected NovaUpdateNoErrorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }

        public NovaUpdateNoErrorException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
}

    public enum UpdateSeverity
    {
        Critical = 0,
        Recommanded = 1,
        Optional

    }

    public enum UpdateType
    {
        Major = 0,
        Patch = 1,
        Addon
    }

}

namespace JalroZo.ZaldeRel {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30128.1")]
    public delegate void GetUpdateIdsCompletedEventHandler(object sender, GetUpdateIdsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30128.1")]
    public delegate void GetUpdateInfoCompletedEventHandler(object sender, GetUpdateInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30128.1")]
    public delegate void GetUpdateURLsCompletedEventHandler(object sender, GetUpdateURLsCompletedEventArgs e);
}
