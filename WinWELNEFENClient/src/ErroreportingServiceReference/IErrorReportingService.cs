namespace WinWELNEFENClient.ErroreportingServiceReference {
    
    
    /// <summary>
    /// The error-reporting service the "Report a Problem" window uploads the zipped logs to; its
    /// endpoint is in App.config.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ErroreportingServiceReference.IErrorReportingService")]
    public interface IErrorReportingService {
        
        [System.ServiceModel.OperationContractAttribute()]
        bool SaveErrorReport(string appName, string fromEmail, string errorDecsription, byte[] errorReportZip);
    }
}
