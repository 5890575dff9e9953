/*
 * Chooses a proxy protocol among SOCKS 4, 4a and 5, or None.
 */
namespace FTP.Data {
    public enum ProxyType {
        None, Socks4, Socks4a, Socks5
    }
}
