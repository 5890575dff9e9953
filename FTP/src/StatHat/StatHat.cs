/*
 * Declares a callback delegate that receives a single reply string.
 */
namespace StatHat {
    public delegate void ReplyDelegate(string reply);
}
