/*
 * Passes each of the four data portal operations, as an opaque byte array, to the channel that
 * ClientBase opens on the given binding and address, and returns the reply bytes as they come; any
 * encoding of those bytes happens outside this class.
 */
namespace Csla.CompressedWcfPortalClient {
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    /// <summary>
    /// WCF client of the compressed WCF data portal.
    /// </summary>
    public partial class WcfPortalClient : ClientBase<IWcfPortal>, IWcfPortal {
        
        public WcfPortalClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public byte[] Create(byte[] requestData) {
            return base.Channel.Create(requestData);
        }
        
        public byte[] Fetch(byte[] requestData) {
            return base.Channel.Fetch(requestData);
        }
        
        public byte[] Update(byte[] requestData) {
            return base.Channel.Update(requestData);
        }
        
        public byte[] Delete(byte[] requestData) {
            return base.Channel.Delete(requestData);
        }
    }
}
