/*
 * Log severity levels as bit values, with client and server levels kept in separate bits.
 */
namespace ThinClient.Models
{
    public enum SeverityLevel
    {
        LOG_CLIENT_DEBUG = 0,
        LOG_SERVER_NOLOG = 8,
        LOG_CLIENT_INFO = 16,
        LOG_CLIENT_WARN = 32,
        LOG_CLIENT_ERROR = 64,
        LOG_SERVER_INFO = 256,
        LOG_SERVER_WARN = 512,
        LOG_SERVER_ERROR = 1024,
        /// <summary>
        /// A bitwise AND with this mask is nonzero for server info, warn or error levels.
        /// </summary>
        LOG_SERVER_MASK = LOG_SERVER_INFO | LOG_SERVER_WARN | LOG_SERVER_ERROR,
        ALWAYS_LOG = -1
    }
}
