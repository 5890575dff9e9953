namespace FTP.LicenseService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://example.org/License", ConfigurationName="LicenseService.LicenseInterface")]
    public interface LicenseInterface {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://example.org/License#generateLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FTP.LicenseService.generateLicenseResponse generateLicense(FTP.LicenseService.generateLicenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://example.org/License#validateLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FTP.LicenseService.validateLicenseResponse validateLicense(FTP.LicenseService.validateLicenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://example.org/License#isValidLicense", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FTP.LicenseService.isValidLicenseResponse isValidLicense(FTP.LicenseService.isValidLicenseRequest request);
    }
}
