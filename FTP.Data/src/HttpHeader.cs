/*
 * Selects one of three HTTP headers: content type, encoding or language.
 */
namespace FTP.Data {
    public enum HttpHeader { ContentType, ContentEncoding, ContentLanguage }
}
