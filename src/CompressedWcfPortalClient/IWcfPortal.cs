namespace Csla.CompressedWcfPortalClient {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CompressedWcfPortalClient.IWcfPortal")]
    public interface IWcfPortal {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfPortal/Create", ReplyAction="http://tempuri.org/IWcfPortal/CreateResponse")]
        byte[] Create(byte[] requestData);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfPortal/Fetch", ReplyAction="http://tempuri.org/IWcfPortal/FetchResponse")]
        byte[] Fetch(byte[] requestData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfPortal/Update", ReplyAction="http://tempuri.org/IWcfPortal/UpdateResponse")]
        byte[] Update(byte[] requestData);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWcfPortal/Delete", ReplyAction="http://tempuri.org/IWcfPortal/DeleteResponse")]
        byte[] Delete(byte[] requestData);
    }
}
