/*
 * Both methods look up a compression provider by ID through ServiceProviderFactory, one for the
 * server side and one for the client side, and turn each failure into a RemotingException so
 * callers catch one exception type.
 */
using QuaneRen.Globals.Service.CompressProvider;
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;

namespace QuaneRen.Globals.Remoting.Sink.CompressSink
{
    internal class CompressSinkHelper
    {
        public static ICompressServerProvider CreateServerCompressProvider(string providerID)
        {
            ICompressServerProvider provider = null;

            try
            {
                // A cast failure also throws inside this try, so an object of the wrong type is
                // reported as a load error, not as not found.
                provider = (ICompressServerProvider) ServiceProviderFactory.CreateServerCachedService(providerID);
            }
            catch (Exception e)
            {
                throw new RemotingException(CultureStrings.CompressProviderLoadError, e);
            }

            // Casting null yields null, so a null from the factory reaches this check and is
            // reported as not found.
            if (provider == null)
            {
                throw new RemotingException(CultureStrings.CompressProviderNotFound);
            }

            return provider;
        }

        public static ICompressClientProvider CreateClientCompressProvider(string providerID)
        {
            ICompressClientProvider provider = null;

            try
            {
                // The client path mirrors the server one, with the same wrapping of lookup and
                // cast errors.
                provider = (ICompressClientProvider) ServiceProviderFactory.CreateClientCachedService(providerID);
            }
            catch (Exception e)
            {
                throw new RemotingException(CultureStrings.CompressProviderLoadError, e);
            }

            if (provider == null)
            {
                throw new RemotingException(CultureStrings.CompressProviderNotFound);
            }

            return provider;
        }
    }
}
