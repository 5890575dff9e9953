namespace FTP.LicenseService
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class generateLicenseRequest
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public int orderId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string email;
        
        public generateLicenseRequest()
        {
        }
        
        public generateLicenseRequest(int orderId, string email)
        {
            this.orderId = orderId;
            this.email = email;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class generateLicenseResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string Result;
        
        public generateLicenseResponse()
        {
        }
        
        public generateLicenseResponse(string Result)
        {
            this.Result = Result;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class validateLicenseRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string licenseKey;

        public validateLicenseRequest()
        {
        }

        public validateLicenseRequest(string licenseKey)
        {
            this.licenseKey = licenseKey;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class validateLicenseResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string Result;

        public validateLicenseResponse()
        {
        }

        public validateLicenseResponse(string Result)
        {
            this.Result = Result;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class isValidLicenseRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string licenseKey;

        public isValidLicenseRequest()
        {
        }

        public isValidLicenseRequest(string licenseKey)
        {
            this.licenseKey = licenseKey;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class isValidLicenseResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string Result;

        public isValidLicenseResponse()
        {
        }

        public isValidLicenseResponse(string Result)
        {
            this.Result = Result;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class LicenseInterfaceClient : System.ServiceModel.ClientBase<FTP.LicenseService.LicenseInterface>, FTP.LicenseService.LicenseInterface
    {
        public LicenseInterfaceClient()
        {
        }

        FTP.LicenseService.generateLicenseResponse FTP.LicenseService.LicenseInterface.generateLicense(FTP.LicenseService.generateLicenseRequest request)
        {
            return base.Channel.generateLicense(request);
        }

        public string generateLicense(int orderId, string email)
        {
            return ((FTP.LicenseService.LicenseInterface)(this)).generateLicense(new FTP.LicenseService.generateLicenseRequest(orderId, email)).Result;
        }

        FTP.LicenseService.validateLicenseResponse FTP.LicenseService.LicenseInterface.validateLicense(FTP.LicenseService.validateLicenseRequest request)
        {
            return base.Channel.validateLicense(request);
        }

        public string validateLicense(string licenseKey)
        {
            return ((FTP.LicenseService.LicenseInterface)(this)).validateLicense(new FTP.LicenseService.validateLicenseRequest(licenseKey)).Result;
        }

        FTP.LicenseService.isValidLicenseResponse FTP.LicenseService.LicenseInterface.isValidLicense(FTP.LicenseService.isValidLicenseRequest request)
        {
            return base.Channel.isValidLicense(request);
        }

        public string isValidLicense(string licenseKey)
        {
            return ((FTP.LicenseService.LicenseInterface)(this)).isValidLicense(new FTP.LicenseService.isValidLicenseRequest(licenseKey)).Result;
        }
    }
}
