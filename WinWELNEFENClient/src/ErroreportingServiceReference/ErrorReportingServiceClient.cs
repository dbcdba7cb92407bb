namespace WinWELNEFENClient.ErroreportingServiceReference {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ErrorReportingServiceClient : System.ServiceModel.ClientBase<WinWELNEFENClient.ErroreportingServiceReference.IErrorReportingService>, WinWELNEFENClient.ErroreportingServiceReference.IErrorReportingService {
        
        public ErrorReportingServiceClient() {
        }
        
        public ErrorReportingServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ErrorReportingServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ErrorReportingServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ErrorReportingServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool SaveErrorReport(string appName, string fromEmail, string errorDecsription, byte[] errorReportZip) {
            return base.Channel.SaveErrorReport(appName, fromEmail, errorDecsription, errorReportZip);
        }
    }
}
