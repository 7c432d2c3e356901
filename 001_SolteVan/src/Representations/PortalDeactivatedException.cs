/*
 * Signals that a portal is marked inactive in its settings while the parser is not in check mode;
 * the parameterless constructor supplies a default message.
 */
namespace SolteVan.Representations {
    public class PortalDeactivatedException : System.Exception {
        public PortalDeactivatedException()
            : base("The portal is currently deactivated.") { }
        public PortalDeactivatedException(string message)
            : base(message) { }
        public PortalDeactivatedException(string message, System.Exception innerException)
            : base(message, innerException) { }
    }
}
