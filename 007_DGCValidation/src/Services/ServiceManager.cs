/*
 * Holds one shared certificate manager and one rule validation service. The static constructor
 * builds both on first use and resolves IDGCDataProvider from Shiny, so Shiny must be configured
 * by then.
 */
using Shiny;

namespace DGC.Validation.Services
{
    internal static class ServiceManager
    {
        public static IPublicCertificateManagerService CertificateManager { get; }
        public static IDGCRuleValidationService ValidationService { get; }

        static ServiceManager()
        {
            CertificateManager = new PublicCertificateManagerService();
            ValidationService = new DGC.Validation.Models.Validation.DGCRuleValidationService();
        }
    }
}
