namespace JalroZo.ZaldeRel {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30128.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ProductUpdateServiceSoap", Namespace="http://update.welridex.com/")]
    public class ProductUpdateService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetUpdateIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdateInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdateURLsOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public ProductUpdateService() {
            this.Url = global::JalroZo.Properties.Settings.Default.JalroZo_ZaldeRel_ProductUpdateService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event GetUpdateIdsCompletedEventHandler GetUpdateIdsCompleted;
        
        /// <remarks/>
        public event GetUpdateInfoCompletedEventHandler GetUpdateInfoCompleted;
        
        /// <remarks/>
        public event GetUpdateURLsCompletedEventHandler GetUpdateURLsCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update.welridex.com/GetUpdateIds", RequestNamespace="http://update.welridex.com/", ResponseNamespace="http://update.welridex.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUpdateIds(int nProductId, ushort nVersionMajor, ushort nVersionMinor, ushort nVersionFix, ushort nVersionBuild) {
            object[] results = this.Invoke("GetUpdateIds", new object[] {
                        nProductId,
                        nVersionMajor,
                        nVersionMinor,
                        nVersionFix,
                        nVersionBuild});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetUpdateIdsAsync(int nProductId, ushort nVersionMajor, ushort nVersionMinor, ushort nVersionFix, ushort nVersionBuild) {
            this.GetUpdateIdsAsync(nProductId, nVersionMajor, nVersionMinor, nVersionFix, nVersionBuild, null);
        }
        
        /// <remarks/>
        public void GetUpdateIdsAsync(int nProductId, ushort nVersionMajor, ushort nVersionMinor, ushort nVersionFix, ushort nVersionBuild, object userState) {
            if ((this.GetUpdateIdsOperationCompleted == null)) {
                this.GetUpdateIdsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateIdsOperationCompleted);
            }
            this.InvokeAsync("GetUpdateIds", new object[] {
                        nProductId,
                        nVersionMajor,
                        nVersionMinor,
                        nVersionFix,
                        nVersionBuild}, this.GetUpdateIdsOperationCompleted, userState);
        }
        
        private void OnGetUpdateIdsOperationCompleted(object arg) {
            if ((this.GetUpdateIdsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateIdsCompleted(this, new GetUpdateIdsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update.welridex.com/GetUpdateInfo", RequestNamespace="http://update.welridex.com/", ResponseNamespace="http://update.welridex.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetUpdateInfo(int nUpdateId, out string strUpdateName, out string strUpdateDescription, out string strUpdateFileUrl, out string strUpdateBannerUrl, out ushort nSeverity, out ushort nType) {
            object[] results = this.Invoke("GetUpdateInfo", new object[] {
                        nUpdateId});
            strUpdateName = ((string)(results[1]));
            strUpdateDescription = ((string)(results[2]));
            strUpdateFileUrl = ((string)(results[3]));
            strUpdateBannerUrl = ((string)(results[4]));
            nSeverity = ((ushort)(results[5]));
            nType = ((ushort)(results[6]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetUpdateInfoAsync(int nUpdateId) {
            this.GetUpdateInfoAsync(nUpdateId, null);
        }
        
        /// <remarks/>
        public void GetUpdateInfoAsync(int nUpdateId, object userState) {
            if ((this.GetUpdateInfoOperationCompleted == null)) {
                this.GetUpdateInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateInfoOperationCompleted);
            }
            this.InvokeAsync("GetUpdateInfo", new object[] {
                        nUpdateId}, this.GetUpdateInfoOperationCompleted, userState);
        }
        
        private void OnGetUpdateInfoOperationCompleted(object arg) {
            if ((this.GetUpdateInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateInfoCompleted(this, new GetUpdateInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://update.welridex.com/GetUpdateURLs", RequestNamespace="http://update.welridex.com/", ResponseNamespace="http://update.welridex.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetUpdateURLs(int nUpdateId, out string strUpdateFileUrl, out string strUpdateBannerUrl) {
            object[] results = this.Invoke("GetUpdateURLs", new object[] {
                        nUpdateId});
            strUpdateFileUrl = ((string)(results[1]));
            strUpdateBannerUrl = ((string)(results[2]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetUpdateURLsAsync(int nUpdateId) {
            this.GetUpdateURLsAsync(nUpdateId, null);
        }
        
        /// <remarks/>
        public void GetUpdateURLsAsync(int nUpdateId, object userState) {
            if ((this.GetUpdateURLsOperationCompleted == null)) {
                this.GetUpdateURLsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateURLsOperationCompleted);
            }
            this.InvokeAsync("GetUpdateURLs", new object[] {
                        nUpdateId}, this.GetUpdateURLsOperationCompleted, userState);
        }
        
        private void OnGetUpdateURLsOperationCompleted(object arg) {
            if ((this.GetUpdateURLsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateURLsCompleted(this, new GetUpdateURLsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30128.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetUpdateIdsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdateIdsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30128.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetUpdateInfoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdateInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string strUpdateName {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
        
        /// <remarks/>
        public string strUpdateDescription {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[2]));
            }
        }
        
        /// <remarks/>
        public string strUpdateFileUrl {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[3]));
            }
        }
        
        /// <remarks/>
        public string strUpdateBannerUrl {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[4]));
            }
        }
        
        /// <remarks/>
        public ushort nSeverity {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ushort)(this.results[5]));
            }
        }
        
        /// <remarks/>
        public ushort nType {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ushort)(this.results[6]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30128.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetUpdateURLsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdateURLsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string strUpdateFileUrl {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
        
        /// <remarks/>
        public string strUpdateBannerUrl {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[2]));
            }
        }
    }
}
